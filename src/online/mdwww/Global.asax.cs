/*
 * Configures routing and a hand-written dependency resolver at startup, and sets the response
 * charset on every request.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using BELTETRA.Biz.MenPiao;
using BELTETRA.Biz.System;
using BELTETRA.Online.MenPiao.Controllers;

namespace BELTETRA.Online
{
    /// <summary>
    /// 站点启动：路由和依赖注入
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // An empty path maps to Piao/Index, and id may be omitted.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Piao", action = "Index", id = UrlParameter.Optional });
            // Each resolve builds new service instances; other types get null, so MVC falls back
            // to its default activator, and GetServices always returns an empty array.
            DependencyResolver.SetResolver(
                t => t == typeof(PiaoController) ? new PiaoController(new OnLineDescriptionService(), new OnLineMenPiaoOrderManagerService())
                    : t == typeof(IUserAccountService) ? (object)new UserAccountService() : null,
                t => new object[0]);
        }

        protected void Application_BeginRequest()
        {
            Response.Charset = "utf-8";
        }
    }
}
