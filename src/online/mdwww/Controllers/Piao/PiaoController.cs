/*
 * Serves the online ticket pages: the home-page sections, the paged scenic-spot list, a detail
 * page with a three-month price calendar, order checking and creation, the handoff to an external
 * payment page, and the result pages. An order moves through detail, check, InputOrderData,
 * booking, PayTo and PaySuccess. InputOrderData reads the posted "type,count|type,count" booking
 * string and passes it to the pricing helpers, which fill the order, its parent and child ticket
 * orders and its detail rows before they are saved together. The current member is looked up from
 * GlobalContext on each access. Failing actions put a message in TempData["PiaoError"] and render
 * the Error view.
 */
using BELTETRA.Biz.MenPiao;
using BELTETRA.Biz.Proxy;
using BELTETRA.Biz.System;
using BELTETRA.Core;
using BELTETRA.Core.Tools;
using BELTETRA.Core.Web;
using BELTETRA.Message;
using BELTETRA.Model.Common;
using BELTETRA.Model.Hotel;
using BELTETRA.Model.MenPiao;
using BELTETRA.Model.Member;
using BELTETRA.Model.Message;
using BELTETRA.Model.Other;
using BELTETRA.QModel;
using BELTETRA.QModel.MenPiao;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace BELTETRA.Online.MenPiao.Controllers
{
    /// <summary>
    /// The description service supplies scenic-spot data and prices, and the order manager service
    /// stores and updates orders; both arrive through the constructor.
    /// </summary>
    public class PiaoController : Controller
    {
        
        /// <summary>
        /// 接口对象
        /// </summary>
        private IOnLineDescriptionService _onLineDescriptionService;

        /// <summary>
        /// Used to save new ticket orders, read them back by order number and record payment
        /// results.
        /// </summary>
        private IOnLineMenPiaoOrderManagerService _onLineMenPiaoOrderManagerService;

        /// <summary>
        /// 机器人账号
        /// </summary>
        private string AccountID
        {
            // Fixed value copied into the AccountId of every ticket order that getTktOrderModels
            // builds.
            get { return "1011000000"; }
        }
        /// <summary>
        /// 会员号
        /// </summary>
        int MEMBERID
        {
            // Not cached: each read goes back to GlobalContext.Current.memberOnlineInfo and
            // converts its memberId again.
            get { return Convert.ToInt32(GlobalContext.Current.memberOnlineInfo.memberId); }
        }
        /// <summary>
        /// 会员账号
        /// </summary>
        public MemberModel MemberModel
        {
            // Each access calls MemberProxy again, so GetOrdersModel, which reads this property
            // three times, makes three member lookups for one order.
            get { return MemberProxy.Current.GetMemberByMemberId(MEMBERID.ToString()); }
        }
        public PiaoController(IOnLineDescriptionService onLineDescriptionService, IOnLineMenPiaoOrderManagerService onLineMenPiaoOrderManagerService)
        {
            // Both services are held for the controller's lifetime and used by the list, detail,
            // order and payment actions.
            this._onLineDescriptionService = onLineDescriptionService;
            this._onLineMenPiaoOrderManagerService = onLineMenPiaoOrderManagerService;
        }

        /// <summary>
        /// 默认页面
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }
        #region 首页方法

        /// <summary>
        /// 门票搜索
        /// </summary>
        public ActionResult PiaoIndexSearch()
        {
            return View();
        }
        /// <summary>
        ///  推荐景点
        /// </summary>
        public ActionResult PiaoRecommend()
        {
            #region 推荐景点
            try
            {
                // Three area-code queries are built and each is sent to GetRecommendTicketByArea:
                // "31" fills DescriptionModels, "32" fills DescriptionModels2 and "33" fills
                // DescriptionModels1, so the view must read each property for the matching block.
                OnLineDescriptionQModel qModel = new OnLineDescriptionQModel { AreaCode = "31" };
                OnLineDescriptionQModel MYQModel = new OnLineDescriptionQModel { AreaCode = "32" };
                OnLineDescriptionQModel XLQModel = new OnLineDescriptionQModel { AreaCode = "33" };
                OnLineDescriptionQModel viewQModel = new OnLineDescriptionQModel
                {
                    DescriptionModels = _onLineDescriptionService.GetRecommendTicketByArea(qModel),
                    DescriptionModels2 = _onLineDescriptionService.GetRecommendTicketByArea(MYQModel),
                    DescriptionModels1 =_onLineDescriptionService.GetRecommendTicketByArea(XLQModel)
                };
                return View(viewQModel);
            }
            catch (System.Exception)
            {
                // Any failure is reported with a fixed message rather than e.Message, so the Error
                // view does not show the exception text for this section.
                TempData["PiaoError"] = "很抱歉，"  ;
                return View("Error");
            }
            #endregion
        }

        /// <summary>
        /// 热门景点
        /// </summary>
        public ActionResult PiaoHot()
        {
            #region 热门景点
            // This action has no try/catch, so an exception from GetHotTicket is not turned into
            // the Error view.
            OnLineDescriptionQModel qModel = new OnLineDescriptionQModel { IsHot = "1" };
            OnLineDescriptionQModel viewQModel = new OnLineDescriptionQModel { DescriptionModels = _onLineDescriptionService.GetHotTicket(qModel) };
            return View(viewQModel);
            #endregion
        }

        /// <summary>
        /// 主题游乐
        /// </summary>
        public ActionResult PiaoTheme()
        {
            #region 主题游乐
            // The theme list is fetched without any query model and placed in ThemeModels.
            OnLineDescriptionQModel viewQModel = new OnLineDescriptionQModel { ThemeModels = _onLineDescriptionService.GetCommTheme() };
            return View(viewQModel);
            #endregion
        }
       
        /// <summary>
        /// 团购特卖
        /// </summary>
        public ActionResult PiaoSpecial()
        {
            #region 特价景点
            // The IsLow flag set to "1" is the only filter passed to GetSpecialTicket.
            OnLineDescriptionQModel qModel = new OnLineDescriptionQModel { IsLow = "1" };
            OnLineDescriptionQModel viewQModel = new OnLineDescriptionQModel { DescriptionModels = _onLineDescriptionService.GetSpecialTicket(qModel) };
            return View(viewQModel);
            #endregion
        }
        /// <summary>
        /// 首页公告
        /// </summary>
        public ActionResult PiaoNotice()
        {
            return View();
        }
        /// <summary>
        /// 主题游玩
        /// </summary>
        public ActionResult PlayTheme()
        {
            return View();
        }

        /// <summary>
        /// 门票滚动图片内容
        /// </summary>
        public ActionResult PiaoFalsh()
        {
            return View();
        }
        /// <summary>
        /// 景点导航内容
        /// </summary>
        public ActionResult PiaoNavigation()
        {
            return View();
        }
        #endregion
        #region 公共方法
        /// <summary>
        ///  景点列表
        /// </summary>
        public ActionResult query(OnLineDescriptionQModel qModel)
        {
            #region 景点列表
            try{

            // A new model is filled so that only the search filters, the paging settings and the
            // result page reach the view.
            OnLineDescriptionQModel s = new OnLineDescriptionQModel();
            s.Name = qModel.Name;
            s.SellPrice = qModel.SellPrice;
            s.Tags = qModel.Tags;
            s.AreaCode = qModel.AreaCode;
            s.PagedSetting = qModel.PagedSetting;
            // GetPagedDescriptions receives the incoming qModel, not s, so every filter it uses
            // comes from the request itself.
            s.PageDescriptionModels = _onLineDescriptionService.GetPagedDescriptions(qModel);
            //但有分页控件的时候 赋值总记录数 这样才能显示出来控件
            qModel.PagedSetting.PagedCount = s.PageDescriptionModels.TotalCount;
            // Ajax paging requests get only the PiaoList partial, built from the same model as the
            // full query page.
            if (Request.IsAjaxRequest())
                return PartialView("PiaoList", s);
            return View("query", s);
            }
            catch (Exception e)
            {
                // The exception message is shown to the user through TempData on the Error view.
                TempData["PiaoError"] = e.Message ;
                return View("Error");
            }
            #endregion
        }

        /// <summary>
        /// 浏览记录
        /// </summary>
        public ActionResult HistoryPiao()
        {
            #region 浏览记录
            // Keys are the decoded "ticketId,areaId" strings that SaveHistoryPiao writes, and
            // values are the decoded ticket names.
            Dictionary<string, string> history = new Dictionary<string, string>();
            int count = 0;

            // Every request cookie is scanned, including those unrelated to ticket history.
            for (int i = 0; i < Request.Cookies.Count; i++)
            {

                // At most six entries are collected; after that the loop keeps running but adds
                // nothing, so with ten history cookies only the first six in request order appear.
                if (count < 6)
                {
                    // The match is a substring test on the cookie name, so any cookie whose name
                    // contains "Ticketliulan" is read.
                    if (Request.Cookies[i].Name.Contains("Ticketliulan"))
                    {

                        // Only the first value key of each cookie is used, and a key already in
                        // the dictionary is skipped, so a duplicate neither throws nor counts
                        // toward the six.
                        if (!history.Keys.Contains(HttpUtility.UrlDecode(Request.Cookies[i].Values.AllKeys[0])))
                        {

                            history.Add(HttpUtility.UrlDecode(Request.Cookies[i].Values.AllKeys[0]), HttpUtility.UrlDecode(Request.Cookies[i].Values[0]));

                            count++;
                        }

                    }
                }

            }
            OnLineDescriptionQModel qmodel = new OnLineDescriptionQModel();
            qmodel.TicketHistoryList = history;
            #endregion
            return View(qmodel);
        }



        #endregion
        #region 订单预订列表

        public ActionResult detail(OnLineDescriptionQModel qModel)
        {
            #region 订单预订列表
            try{

            // Without a ticket Id the plain Index view is rendered instead of the detail page.
            if (qModel.Id.IsNullOrEmpty())
                return View("Index");
            List<DateCollection> list = new List<DateCollection>();
            DateBuild build = new DateBuild();
            // The calendar starts from the database clock, not the web server clock.
            DateTime time = DBTools.GetSysDate();
            // Builds three consecutive months starting at the current one, each with the months on
            // either side for calendar navigation.
            for (int i = 0; i < 3; i++)
            {
                DateCollection dates = new DateCollection();
                //上一年
                dates.LastYear = time.AddMonths(i - 1).Year;
                //下一年
                dates.Year = time.AddMonths(i).Year;
                // Neighbouring years come from adding months, so a December entry gets Mouth 12,
                // NextMouth 1 and a NextYear one higher than Year, while LastYear stays equal to
                // Year.
                dates.NextYear = time.AddMonths(i + 1).Year;
                //上一月
                dates.LastMouth = time.AddMonths(i - 1).Month;
                //下一月
                dates.Mouth = time.AddMonths(i).Month;
                dates.NextMouth = time.AddMonths(i + 1).Month;
                //获取日期数据
                dates.list = build.GetMouth(time.AddMonths(i));
                list.Add(dates);
            }

            OnLineDescriptionQModel qModele = new OnLineDescriptionQModel();
            // The ticket is loaded first because both the price lookup and the history cookie
            // below read its ID, Area and Name.
            qModele.DescriptionModelPiao = _onLineDescriptionService.GetDescriptionModelById(qModel);
            qModele.PlayDate = qModel.PlayDate;
            // Prices are attached to the three calendars by ticket ID, with TiQianDays converted
            // to int through Convertor.ToInt before it is passed.
            qModele.DateList = _onLineDescriptionService.GetPriceByDate(list, qModele.DescriptionModelPiao.ID, Convertor.ToInt(qModele.DescriptionModelPiao.TiQianDays));
            // Ajax calls get only the quota list partial and return before the history cookie is
            // written, so only full-page visits count as browsing history.
            if (Request.IsAjaxRequest())
                return PartialView("PiaoQuotaList", qModele);
             //保存本地浏览记录
            SaveHistoryPiao(qModele.DescriptionModelPiao.ID, qModele.DescriptionModelPiao.Area, qModele.DescriptionModelPiao.Name);
            return View("detail", qModele);
            }
            catch (Exception e)
            {
                TempData["PiaoError"] = e.Message;
                return View("Error");
            }
            #endregion
        }
        #endregion
         /// <summary>
         /// 目的地-相关区域 门票列表
         /// </summary>
         /// <returns></returns>
        public ActionResult PiaoCorrelation()
        {
            return View();
        }
        #region 订单检查信息
        /// <summary>
        /// 检查订单信息
        /// </summary>
        /// <param name="qModel"></param>
        /// <returns></returns>
        public ActionResult check(OnLineDescriptionQModel qModel)
        {
            #region 检查订单信息
            try{

            // Without a ticket Id the user is sent to the Index view instead.
            if (qModel.Id.IsNullOrEmpty())
                return View("Index");
            // A missing play date defaults to today's date from the database clock, as a short
            // date string.
            if (qModel.PlayDate.IsNullOrEmpty())
                qModel.PlayDate = DBTools.GetSysDate().ToShortDateString();
            OnLineDescriptionQModel qModele = new OnLineDescriptionQModel();
            qModele.DescriptionModelPiao = _onLineDescriptionService.GetDescriptionModelById(qModel);
            qModele.PlayDate = qModel.PlayDate;
            //账户余额
            qModele.AccountAward = MemberModel.Points.ToString();
            // The last character of BookNum is dropped, e.g. "1,2|2,1|" becomes "1,2|2,1", so a
            // trailing separator does not reach the view; an empty BookNum makes Substring throw
            // and leads to the Error view.
            qModele.BookNum=qModel.BookNum.Substring(0,qModel.BookNum.Length-1);
            return View(qModele);
            }
            catch (System.Exception e)
            {
                TempData["PiaoError"] = e.Message;
                return View("Error");
            }
            #endregion
        }
        #endregion
        #region 录入订单信息
        /// <summary>
        /// 订单订单
        /// </summary>
        /// <param name="qModel"></param>
        /// <returns></returns>
        public ActionResult InputOrderData(TicketOrderQModel qModel)
        {
            #region 录入订单信息
            try
            {
                TicketOrderQModel s = new TicketOrderQModel();
                // The ticket description is loaded first because every pricing helper reads its
                // prices, cost, IsSuit flag and suit quotas.
                s.descriptionModel = _onLineDescriptionService.GetDescriptionModelInformationById(qModel);
                // Dropping the last character removes a trailing separator, e.g. "1,2|2,1|"
                // becomes "1,2|2,1"; an empty final segment would make detail[1] in the helpers
                // throw.
                s.BookPersonInforamtion = qModel.BookPersonInforamtion.Substring(0, qModel.BookPersonInforamtion.Length - 1);
                s.PlayDate = qModel.PlayDate;
                s.PaymentType = qModel.PaymentType;
                s.AlreadyReward = qModel.AlreadyReward;
                // GetOrdersModel must run after descriptionModel and BookPersonInforamtion are
                // set, because it prices the order from them.
                s.ordersModel = GetOrdersModel(s);
                // Points used may not exceed the smaller of the member's points and the order
                // total: with 30 points and a total of 250, asking for 40 throws and shows this
                // message on the Error view.
                if (Convertor.ToDecimal(s.AlreadyReward, 0) > Math.Min(MemberModel.Points, s.ordersModel.TolRe))
                    throw new Exception("使用积分不能超过可用积分和订单金额");
                // The ticket orders copy ordersModel.OrderNo, so they are built after the order;
                // the detail rows use the same order number.
                s.TktOrderModelList = getTktOrderModels(s);
                s.TktOrderDetailModels = GetTktOrderDetailModels(s);
                //插入数据
                _onLineMenPiaoOrderManagerService.AddPiaoOrder(s);
                // After saving, the user is sent to booking with the new order number in the query
                // string.
                return RedirectToAction("booking", new { ordersNo = s.ordersModel.OrderNo });
            }
            catch (System.Exception e)
            {
                TempData["PiaoError"] = e.Message;
                return View("Error");
            }
            #endregion
        }

        /// <summary>
        /// 预定成功后
        /// </summary>
        /// <param name="ordersNo"></param>
        /// <returns></returns>
        public ActionResult booking(string ordersNo)
        {
            #region 预定成功
            try{

            OnLineDescriptionQModel qModel = new OnLineDescriptionQModel();

            TicketOrderQModel s = new TicketOrderQModel();


            // The order is read back by number; its TicketCode and UseDate are then used to reload
            // the ticket description for the view.
            s.tkt_orderModel = _onLineMenPiaoOrderManagerService.GetOrderInformation(ordersNo);



            qModel.TicketCode = s.tkt_orderModel.TicketCode;
            // The stored use date is turned into a short date string because the description
            // lookup takes PlayDate as text.
            qModel.PlayDate = Convertor.ToDateTime(s.tkt_orderModel.UseDate).ToShortDateString();


            s.descriptionModel = _onLineDescriptionService.GetDescriptionModelByCode(qModel);
            return View(s);
            }
            catch (System.Exception e)
            {
                TempData["PiaoError"] = e.Message;
                return View("Error");
            }
            #endregion
        }
        #endregion
        #region 跳转到订单处理页面

        /// <summary>
        /// 订单成功
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="payType"></param>
        /// <returns></returns>
        public ActionResult PayTo(string orderNo, string payType)
        {
            #region 跳转到订单处理页面
            try
            {
                // The Type query parameter separates the first visit from the return of the
                // payment page: when it is absent the payment starts, and when present it carries
                // the result.
                var Type = Request.QueryString["Type"];
                TicketOrderQModel s = new TicketOrderQModel();
                if (string.IsNullOrEmpty(Type))
                {
                    if (string.IsNullOrEmpty(orderNo))
                    {
                        Response.Redirect("");
                    }
                    s.tkt_orderModel = _onLineMenPiaoOrderManagerService.GetOrderInformation(orderNo);

                    // The placeholders take the order number, the encoded body and subject, the
                    // amount due and the URL to return to.
                    string url = "https://pay.payment-gateway.example/PayMent.aspx?orderNo={0}&platform=alipay&body={1}&subject={2}&total_fee={3}&URL={4}";
                    // Body and subject are URL-encoded as GB2312 rather than UTF-8 before they go
                    // into the payment URL.
                    string body = HttpUtility.UrlEncode("示例旅游网站", System.Text.Encoding.GetEncoding("GB2312"));
                    string subject = HttpUtility.UrlEncode(s.tkt_orderModel.Name, System.Text.Encoding.GetEncoding("GB2312"));
                    // The amount due is Amount minus Rebate formatted as "0.00", e.g. 250 - 20
                    // gives "230.00", and the return URL is this request's own URL so the payment
                    // page can come back to PayTo.
                    url = string.Format(url, s.tkt_orderModel.OrderNo, body, subject, (s.tkt_orderModel.Amount - s.tkt_orderModel.Rebate).ToString("0.00"), Request.Url);
                    decimal payAmount = s.tkt_orderModel.Amount - s.tkt_orderModel.Rebate;
                    // A positive amount goes to the payment page; when points cover the whole
                    // order (amount due zero or less) the order is marked paid at once without
                    // leaving the site.
                    if (payAmount > 0)
                        Response.Redirect(url);
                    else
                    {
                        // PaySuccess set to 1 is both sent to PaySuccess and present on the model
                        // passed to the update below.
                        s.tkt_orderModel.PaySuccess = 1;
                        SendMessage(s.tkt_orderModel, 1);
                        // The order is updated with the value 2 and the current member's
                        // AccountId, the same call that follows a returned payment.
                        _onLineMenPiaoOrderManagerService.UpdateOrderInformationByPay(s.tkt_orderModel, 2, MemberModel.AccountId);
                        return RedirectToAction("PaySuccess", new { orderNo = s.tkt_orderModel.OrderNo, payType = s.tkt_orderModel.PaySuccess });
                    }
                }
                //成功
                else
                {
                    // Type "1" is handled as a successful payment; any other value reaches the
                    // view as PaySuccess 0.
                    if (Type == "1")
                    {
                        try
                        {
                            // The OrderNo query value loses its first and last character before
                            // lookup, e.g. a six-character value yields its middle four.
                            var t = Request.QueryString["OrderNo"].Substring(1, Request.QueryString["OrderNo"].Length - 2);
                            s.tkt_orderModel = _onLineMenPiaoOrderManagerService.GetOrderInformation(t);
                            SendMessage(s.tkt_orderModel, 1);
                            _onLineMenPiaoOrderManagerService.UpdateOrderInformationByPay(s.tkt_orderModel, 2, MemberModel.AccountId);
                        }
                        catch (Exception ex)
                        {
                            // The original message is kept and extended, so the outer catch shows
                            // both texts on the Error view.
                            throw new Exception(ex.Message + "支付成功后,更新错误");
                        }
                        s.tkt_orderModel.PaySuccess = 1;
                    }
                    else
                    {
                        s.tkt_orderModel.PaySuccess = 0;
                    }
                }
                // Both the returned-payment branches end here, with the order number and the 0 or
                // 1 result in the query string.
                return RedirectToAction("PaySuccess", new { orderNo = s.tkt_orderModel.OrderNo, payType = s.tkt_orderModel.PaySuccess });
            }
            catch (System.Exception e)
            {
                TempData["PiaoError"] = e.Message;
                return View("Error");
            }
            #endregion

        }

        /// <summary>
        /// 返回预订成功
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="payType"></param>
        /// <returns></returns>
        public ActionResult PaySuccess(string orderNo, int payType)
        {
            try{
                // The result page only echoes the order number and the pay result from the query
                // string; nothing is reloaded here.
                TicketOrderQModel qModel = new TicketOrderQModel();
                qModel.OrderNo = orderNo;
                qModel.PaySuccess = payType;
                return View(qModel);
            }
            catch (System.Exception e)
            {
                TempData["PiaoError"] = e.Message;
                return View("Error");
            }
        }
        #endregion
        #region 填充创建订单实体类
        /// <summary>
        /// 创建订单信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public OrdersModel GetOrdersModel(TicketOrderQModel model)
        {
            // Builds the top-level order from the booking string and the current member; it needs
            // descriptionModel and BookPersonInforamtion already set.
            OrdersModel orders = new OrdersModel();
            // TolRe is the sale total from GetAmount and TolDue the cost total from GetAllCost,
            // e.g. 2 adults at 100 and 1 child at 50 with cost 60 give 250 and 180.
            orders.TolRe =  GetAmount(model,0,0.0m);
            orders.TolDue = GetAllCost(model,0);
            // The order number comes from DBTools.GetSeqNo; the ticket orders and detail rows
            // later copy it.
            orders.OrderNo = DBTools.GetSeqNo("04", "", "1");
            orders.LinkMan = Convertor.ToInt(MemberModel.MemberId);
            orders.LinkNum = MemberModel.LoginMobile;
            orders.State = 0;
            orders.LinkManName = MemberModel.CnName;
            orders.LinkType = 5;
            orders.CreateTime = DBTools.GetSysDate();
            return orders;
        }

        /// <summary>
        /// 创建子订单信息(主订单 和 子订单)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public IList<Tkt_OrderModel> getTktOrderModels(TicketOrderQModel model)
        {
            // Returns the parent ticket order first, then its children: one child for a normal
            // ticket, one per suit quota for a suit, and no children for any other IsSuit value.
            IList<Tkt_OrderModel> TktOrderModelList = new List<Tkt_OrderModel>();
            decimal award = GetAward(model);
            // The ticket count and total award are computed once and shared by the parent and
            // every child order.
            int page = GetPageAmount(model);

            //主订单
            Tkt_OrderModel mainOrderModel = new Tkt_OrderModel
            {
                TicketOrderNo = DBTools.GetSeqNo("05", "M", "1"),
                OrderNo = model.ordersModel.OrderNo,
                TicketCode = model.descriptionModel.TicketCode,
                ParentTicketCode = model.descriptionModel.TicketCode,
                FromType = 2,
                AccountId = AccountID,
                ReceiveMode = 2,
                Name = model.descriptionModel.Name,
                ReceiveStatus = 0,
                PayStatus = 0,
                ReceiveWay = Convertor.ToInt(model.PaymentType),
                PageCount = page,
                IsUsed = 0,
                IsParent = 1,
                UseDate = Convertor.ToDateTime(model.PlayDate),
                Amount = GetAmount(model, 0, 0.0m),
                Cost = GetAllCost(model,0),
                Rebate = Convertor.ToDecimal(model.AlreadyReward, 0),
                Award = award,
                Profit = GetAmount(model, 0, 0.0m) - GetAllCost(model, 0) - Convertor.ToDecimal(model.AlreadyReward, 0)
            };

            // The parent carries the totals: with a 250 sale, 180 cost and 20 points used, Amount
            // is 250, Cost 180, Rebate 20 and Profit 250 - 180 - 20 = 50.
            TktOrderModelList.Add(mainOrderModel);
            // A normal ticket gets a single child order for the same ticket code.
            if (model.descriptionModel.IsSuit == 0)
            {
                //子订单
                Tkt_OrderModel orderModel = new Tkt_OrderModel
                {
                    TicketOrderNo = DBTools.GetSeqNo("05", "M", "1"),
                    OrderNo = model.ordersModel.OrderNo,
                    TicketCode = model.descriptionModel.TicketCode,
                    ParentTicketCode = model.descriptionModel.TicketCode,
                    FromType = 2,
                    AccountId = AccountID,
                    ReceiveStatus = 0,
                    PayStatus = 0,
                    Name = model.descriptionModel.Name,
                    ReceiveMode = 2,
                    PageCount = page,
                    ReceiveWay = Convertor.ToInt(model.PaymentType),
                    IsParent = 0,
                    IsUsed = 0,
                    UseDate = Convertor.ToDateTime(model.PlayDate),
                    Cost = GetCost(model, 0, "0"),
                    Profit = GetReadyAmount(model, 0, 0.0m) - GetCost(model, 0, "0")
                };
                // The child's profit uses the total after points, e.g. (250 - 20) - 180 = 50,
                // matching the parent's profit for a normal ticket.
                TktOrderModelList.Add(orderModel);
            }else if (model.descriptionModel.IsSuit == 1)
            {
                // For a suit, each quota becomes a child order under its own child code, priced
                // with that quota's cost and profit ratio.
                foreach (var quota in model.descriptionModel.SuitQuotaModel)
                {
                    //子订单
                    Tkt_OrderModel orderModel = new Tkt_OrderModel
                    {
                        TicketOrderNo = DBTools.GetSeqNo("05", "M", "1"),
                        OrderNo = model.ordersModel.OrderNo,
                        TicketCode = quota.ChildCode,
                        ParentTicketCode = quota.TicketCode,
                        FromType = 2,
                        ReceiveMode = 2,
                        PageCount = page,
                        Name = quota.Name,
                        ReceiveStatus = 0,
                        AccountId = AccountID,
                        ReceiveWay = Convertor.ToInt(model.PaymentType),
                        PayStatus = 0,
                        IsParent = 0,
                        IsUsed = 0,
                        UseDate = Convertor.ToDateTime(model.PlayDate),
                        Cost = GetCost(model, 1, quota.Cost),
                        Profit = GetReadyAmount(model, 1, quota.ProfitRatio) - GetCost(model, 1, quota.Cost)
                    };
                    // Each suit child takes a share of the points-reduced total: with 230 after
                    // points, ProfitRatio 40 and quota cost 30 for 3 tickets, profit is 92.00 - 90
                    // = 2.00.
                    TktOrderModelList.Add(orderModel);
                }
            }

            return TktOrderModelList;
        }
        /// <summary>
        /// 总成本
        /// </summary>
        /// <returns></returns>
        public decimal GetAllCost(TicketOrderQModel model, int type)
        {
            // Cost total for the whole booking; the type argument is not read.
            decimal amount = 0m;
            string[] arr = model.BookPersonInforamtion.Split('|');//对数据进行拆分，{0,2}对应的是规则表中的一行记录
            if (model.descriptionModel.IsSuit == 1)
            {

                // For a suit, the per-ticket cost is the sum of all quota costs, e.g. quotas
                // costing 30 and 45 give 75 per ticket.
                decimal suitCost = model.descriptionModel.SuitQuotaModel.Sum(
                    x => Convertor.ToDecimal(x.Cost, 0));
                // Every entry is costed at the same per-ticket cost regardless of its person type,
                // so 3 tickets of a 75 suit cost 225.
                foreach (var child in arr)
                {
                    string[] detail = child.Split(',');

                    amount += Convertor.ToInt(detail[1]) * suitCost;//对应的类别 值乘以价格
                }
                return amount;
            }

            // A normal ticket uses the single Cost from OnLinePiaoQModel, e.g. "1,2|2,1" with cost
            // 60 gives 3 × 60 = 180.
            foreach (var child in arr)
            {
                string[] detail = child.Split(',');

                amount += Convertor.ToInt(detail[1]) * Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.Cost, 0);//对应的类别 值乘以价格
            }

            return amount;//返回总成本

        }

        /// <summary>
        /// 获取总人数
        /// </summary>
        /// <returns></returns>
        public int GetPageAmount(TicketOrderQModel model)
        {
            // Sums the count field of each entry regardless of type, e.g. "1,2|2,1|3,0" gives 3.
            int numPage = 0;
            string[] arr = model.BookPersonInforamtion.Split('|');//对数据进行拆分，{0,2}对应的是规则表中的一行记录
            foreach (var child in arr)
            {
             numPage += Convertor.ToInt(child.Split(',')[1]);
            }

            return numPage;//返回总人数
        }
        /// <summary>
        /// 总价格
        /// </summary>
        /// <returns></returns>
        private decimal GetAmount(TicketOrderQModel model, int type, decimal? profit)
        {
            // Prices each entry by its person type; type 1 uses AuditPrice, 2 ChildPrice and 3
            // OtherPrice, and any other type adds nothing.
            decimal amount = 0m;
            string[] arr = model.BookPersonInforamtion.Split('|');//对数据进行拆分，{0,2}对应的是规则表中的一行记录
            foreach (var child in arr)
            {
                string[] detail = child.Split(',');
                // With AuditPrice 100 and ChildPrice 50, "1,2|2,1" totals 2 × 100 + 1 × 50 = 250.
                if (Convertor.ToInt(detail[0]) == 1)
                    amount += Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.AuditPrice, 0) * Convertor.ToInt(detail[1]);
                if (Convertor.ToInt(detail[0]) == 2)
                    amount += Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.ChildPrice, 0) * Convertor.ToInt(detail[1]);
                if (Convertor.ToInt(detail[0]) == 3)
                    amount += Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.OtherPrice,0) * Convertor.ToInt(detail[1]);
            }
            // Type 1 turns the total into a percentage share rounded to two places, e.g. 250 with
            // profit 10 gives 25.00; type 0 returns the plain total.
            if (type == 1)
            {
                amount = Math.Round(Convertor.ToDecimal(amount * profit) / 100, 2);
            }
            
            return amount;//返回总价格
        }

        /// <summary>
        /// 总价格
        /// </summary>
        /// <returns></returns>
        private decimal GetReadyAmount(TicketOrderQModel model, int type, decimal? profit)
        {
            // Same pricing as GetAmount, but the points used are taken off before any percentage
            // is applied.
            decimal amount = 0m;
            decimal alreadyReward = Convertor.ToDecimal(model.AlreadyReward, 0);
            string[] arr = model.BookPersonInforamtion.Split('|');//对数据进行拆分，{0,2}对应的是规则表中的一行记录
            foreach (var child in arr)
            {
                string[] detail = child.Split(',');
                if (Convertor.ToInt(detail[0]) == 1)
                    amount += Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.AuditPrice, 0) * Convertor.ToInt(detail[1]);
                if (Convertor.ToInt(detail[0]) == 2)
                    amount += Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.ChildPrice, 0) * Convertor.ToInt(detail[1]);
                if (Convertor.ToInt(detail[0]) == 3)
                    amount += Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.OtherPrice, 0) * Convertor.ToInt(detail[1]);
            }
            // Points come off the full total, e.g. 250 - 20 = 230; with type 1 and profit 40 the
            // result is then 92.00.
            amount -= alreadyReward;
            if (type == 1)
            {
                amount = Math.Round(Convertor.ToDecimal(amount * profit) / 100, 2);
            }

            return amount;//返回总价格
        }


        /// <summary>
        /// 计算返点
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private decimal GetAward(TicketOrderQModel model)
        {
            // Award per ticket times the number of tickets, whatever their type, e.g. ReturnReward
            // 5 and 3 tickets give 15.
            decimal award = 0m;
            string[] arr = model.BookPersonInforamtion.Split('|');//对数据进行拆分，{0,2}对应的是规则表中的一行记录
            decimal returnReward = Convertor.ToDecimal(model.descriptionModel.ReturnReward, 0);
            foreach (var child in arr)
            {
                string[] detail = child.Split(',');

                award += Convertor.ToInt(detail[1]) * returnReward;//对应的类别 值乘以返点
            }

            return award;//返回总返点
        }


        /// <summary>
        /// 总成本
        /// </summary>
        /// <returns></returns>
        private decimal GetCost(TicketOrderQModel model, int type, string cost)
        {
            // Type 0 costs every ticket at the description's Cost; type 1 uses the cost string
            // passed in, which getTktOrderModels takes from one suit quota.
            decimal amount = 0m;
            string[] arr = model.BookPersonInforamtion.Split('|');//对数据进行拆分，{0,2}对应的是规则表中的一行记录
            //普通票
            if (type == 0)
            {
                foreach (var child in arr)
                {
                    string[] detail = child.Split(',');
                    amount += Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.Cost, 0) * Convertor.ToInt(detail[1]);
                }
            }
                //套票
            else if (type == 1)
            {
                foreach (var child in arr)
                {
                    string[] detail = child.Split(',');
                    // With a quota cost of "30" and 3 tickets the result is 90; a cost that does
                    // not convert counts as 0.
                    amount += Convertor.ToInt(detail[1]) * Convertor.ToDecimal(cost, 0);//对应的类别 值乘以价格
                }
            }
            return amount;//返回总成本
        }

        /// <summary>
        /// 订单详情数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public IList<Tkt_OrderDetailModel> GetTktOrderDetailModels(TicketOrderQModel model)
        {
            // Builds one detail row per person type in the booking string, priced the same way as
            // GetAmount.
            IList<Tkt_OrderDetailModel> OrderDetailList = new List<Tkt_OrderDetailModel>();
            decimal cost=0M;
            string[] arr = model.BookPersonInforamtion.Split('|');//对数据进行拆分，{0,2}对应的是规则表中的一行记录
            // For a suit, every row's unit cost is the sum of the quota costs, the same figure
            // GetAllCost uses.
            if (model.descriptionModel.IsSuit == 1)
            {
                cost = model.descriptionModel.SuitQuotaModel.Sum(
                    x => Convertor.ToDecimal(x.Cost, 0));
            }
            foreach (var child in arr)
            {
                // Entries with a count of zero produce no row, so "1,2|2,0" yields only the adult
                // row.
                if (Convertor.ToInt(child.Split(',')[1]) == 0)
                    continue;
                Tkt_OrderDetailModel detaiModel = new Tkt_OrderDetailModel();
                detaiModel.OrderNo = model.ordersModel.OrderNo;
                // Each row gets its own code from GetSeqNo and shares the order's number.
                detaiModel.OrderDetailCode = DBTools.GetSeqNo("06", "M", "");
                if (Convertor.ToInt(child.Split(',')[0]) == 1)
                {
                    detaiModel.PersonType = "成人票";
                    detaiModel.PageCount = Convertor.ToInt(child.Split(',')[1]);
                    detaiModel.Price = Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.AuditPrice, 0);
                    // Row amount is count times unit price, e.g. 2 adults at 100 give 200;
                    // TotalCost is count times unit cost the same way.
                    detaiModel.Amount = detaiModel.PageCount * detaiModel.Price;
                    if (model.descriptionModel.IsSuit == 0)
                    {
                        detaiModel.Cost = Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.Cost, 0);
                        detaiModel.TotalCost = detaiModel.PageCount * detaiModel.Cost;
                    }
                    else
                    {
                        detaiModel.Cost = cost;
                        detaiModel.TotalCost = detaiModel.PageCount * detaiModel.Cost;
                    }

                }
                if (Convertor.ToInt(child.Split(',')[0]) == 2)
                {
                    detaiModel.PersonType = "小孩票";
                    detaiModel.PageCount = Convertor.ToInt(child.Split(',')[1]);
                    detaiModel.Price = Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.ChildPrice, 0);
                    detaiModel.Amount = detaiModel.PageCount * detaiModel.Price;
                    if (model.descriptionModel.IsSuit == 0)
                    {
                        detaiModel.Cost = Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.Cost, 0);
                        detaiModel.TotalCost = detaiModel.PageCount * detaiModel.Cost;
                    }
                    else
                    {
                        detaiModel.Cost = cost;
                        detaiModel.TotalCost = detaiModel.PageCount * detaiModel.Cost;
                    }
                }
                if (Convertor.ToInt(child.Split(',')[0]) == 3)
                {
                    // Type 3 rows take their label from OtherName instead of a fixed text.
                    detaiModel.PersonType = model.descriptionModel.OnLinePiaoQModel.OtherName;
                    detaiModel.PageCount = Convertor.ToInt(child.Split(',')[1]);
                    detaiModel.Price = Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.OtherPrice, 0);
                    detaiModel.Amount = detaiModel.PageCount * detaiModel.Price;
                    if (model.descriptionModel.IsSuit == 0)
                    {
                        detaiModel.Cost = Convertor.ToDecimal(model.descriptionModel.OnLinePiaoQModel.Cost, 0);
                        detaiModel.TotalCost = detaiModel.PageCount * detaiModel.Cost;
                    }
                    else
                    {
                        detaiModel.Cost = cost;
                        detaiModel.TotalCost = detaiModel.PageCount * detaiModel.Cost;
                    }
                }
                // A type other than 1, 2 or 3 still adds a row, with only the order number and
                // detail code set.
                OrderDetailList.Add(detaiModel);
            }

            return OrderDetailList;
        }
        #endregion
        #region 其他方法
        /// <summary>
        /// 保存浏览记录到cookies中
        /// </summary>
        /// <param name="TktId"></param>
        private void SaveHistoryPiao(int TktId, string areaId, string tktName)
        {
            // One cookie per ticket, named "Ticketliulan" plus its id, so viewing the same ticket
            // again replaces its cookie rather than adding another.
            HttpCookie cookie = new HttpCookie(HttpUtility.UrlEncode("Ticketliulan" + TktId));
            // History expires one day after the database time of the visit.
            cookie.Expires = DBTools.GetSysDate().AddDays(1);
            // The single value key is "id,area" and its value the ticket name, both encoded;
            // HistoryPiao decodes and reads them back.
            cookie.Values.Add(HttpUtility.UrlEncode(TktId.ToString() + "," + areaId), HttpUtility.UrlEncode(tktName));
            Response.Cookies.Add(cookie);
        }


        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="model"></param>
        /// <param name="type">0预订订单 1支付成功</param>
        private void SendMessage(Tkt_OrderModel model, int type)
        {
            // Type 0 sends a booking message and type 1 a payment message, both to OrderMobile;
            // any other type sends nothing.
            try
            {
                //预订订单
                if (type == 0)
                {
                    MessageModel msgModel = new MessageModel();
                    msgModel.AppId = "1";
                    msgModel.MsgContent = string.Format("您好，您的订单（{0}）预定成功！感谢您的支持。", model.OrderNo);
                    msgModel.MobileNo = model.OrderMobile;
                
                    Client s = new Client();
                    s.sendSMSForClient(msgModel.AppId, msgModel.MsgContent, msgModel.MobileNo);
                }//支付成功
                else  if (type == 1)
                {
                    MessageModel msgModel = new MessageModel();
                    msgModel.AppId = "1";
                    // The payment message puts LinkMan before the greeting and the order number in
                    // the brackets.
                    msgModel.MsgContent = string.Format("{0}您好，您的订单（{1}）已付款成功！感谢您的支持。",model.LinkMan, model.OrderNo);
                    msgModel.MobileNo = model.OrderMobile;
                
                    Client s = new Client();

                    s.sendSMSForClient(msgModel.AppId, msgModel.MsgContent, msgModel.MobileNo);
                }
            }
            catch (System.Exception ex)
            {
                // Failures are only logged, so an SMS error never stops the payment update that
                // follows in PayTo.
                ex.WriteErrorLog();
            }
            
        }

        #endregion
        /// <summary>
        /// 异步刷新页面上头部（个人）
        /// </summary>
        /// <returns></returns>
        public ActionResult Header()
        {
            // Restores the login from the login cookie only when no member is in the global
            // context; an existing member is left as it is.
            if (GlobalContext.Current.memberOnlineInfo == null)
            {
                if (System.Web.HttpContext.Current.Request.Cookies[OperateCookies.cookieName] != null)
                {
                    if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Cookies[OperateCookies.cookieName].Values["AccountId"].ToString()))
                    {
                        HttpCookie cookie = System.Web.HttpContext.Current.Request.Cookies[OperateCookies.cookieName];
                        // AccountId and memberId are stored encrypted; a decrypted memberId that
                        // is not a number makes long.Parse throw, and this action has no catch.
                        string accId = Security.ToDecrypt(cookie.Values["AccountId"].ToString());
                        long memberId = long.Parse(Security.ToDecrypt(cookie.Values["memberId"].ToString()));
                        IUserAccountService memservice = ServiceLocator.Current.GetInstance<IUserAccountService>();
                        // The decrypted pair is checked with the account service before the
                        // cookie's names are trusted for the header.
                        if (memservice.CheckCookies(accId, memberId))
                        {
                            MemberInfo member = new MemberInfo();
                            member.AccountId = accId;
                            member.memberId = memberId;
                            member.LoginName = cookie.Values["LoginName"];
                            member.CnName = cookie.Values["CnName"];
                            // Setting the member here makes MEMBERID and MemberModel usable in
                            // later requests handled through GlobalContext.
                            GlobalContext.Current.memberOnlineInfo = member;
                        }
                    }
                    
                }
               
               
            }

            // The header view is rendered whether or not a member was restored.
            return View();
        }
    }
}
