<%@ Application Inherits="BELTETRA.Online.MvcApplication" Language="C#" %>
