/*
 * Query and view models that carry both input filters and result lists for the ticket pages, plus
 * shared paging defaults. Filter values arrive as strings, so numeric or date use needs Convertor.
 * Result collections stay null until filled, except PagedSetting, which is created with each
 * instance.
 */
using System.Collections.Generic;
using BELTETRA.Model.Common;
using BELTETRA.Model.Hotel;
using BELTETRA.Model.MenPiao;
using BELTETRA.Model.Other;

namespace BELTETRA.QModel
{
    /// <summary>
    /// 分页设置
    /// </summary>
    public class PagedSetting
    {
        /// <summary>
        /// One-based page index by default, with ten rows per page.
        /// </summary>
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        /// <summary>
        /// No initializer, so it is 0 until set.
        /// </summary>
        public int PagedCount { get; set; }
    }
}

namespace BELTETRA.QModel.MenPiao
{
    /// <summary>
    /// 门票查询
    /// </summary>
    public class OnLineDescriptionQModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string AreaCode { get; set; }
        public string Tags { get; set; }
        public decimal? SellPrice { get; set; }
        public string IsHot { get; set; }
        public string IsLow { get; set; }
        public string TicketCode { get; set; }
        /// <summary>
        /// Text rather than DateTime; Convertor.ToDateTime returns DateTime.MinValue if it cannot
        /// be parsed.
        /// </summary>
        public string PlayDate { get; set; }
        public string BookNum { get; set; }
        public string AccountAward { get; set; }
        /// <summary>
        /// Initialized here so paging values can be read without a null check.
        /// </summary>
        public PagedSetting PagedSetting { get; set; } = new PagedSetting();
        public IList<DescriptionModel> DescriptionModels { get; set; }
        public IList<DescriptionModel> DescriptionModels1 { get; set; }
        public IList<DescriptionModel> DescriptionModels2 { get; set; }
        public IList<ThemeModel> ThemeModels { get; set; }
        public PagedList<DescriptionModel> PageDescriptionModels { get; set; }
        public DescriptionModel DescriptionModelPiao { get; set; }
        public List<DateCollection> DateList { get; set; }
        /// <summary>
        /// Keys must be unique; adding a duplicate key with Add throws.
        /// </summary>
        public Dictionary<string, string> TicketHistoryList { get; set; }
    }

    /// <summary>
    /// 门票订单
    /// </summary>
    public class TicketOrderQModel
    {
        public string Id { get; set; }
        public string BookPersonInforamtion { get; set; }
        public string PlayDate { get; set; }
        public string PaymentType { get; set; }
        public string AlreadyReward { get; set; }
        public string OrderNo { get; set; }
        /// <summary>
        /// An int, whereas the other order fields here are strings.
        /// </summary>
        public int PaySuccess { get; set; }
        public DescriptionModel descriptionModel { get; set; }
        public OrdersModel ordersModel { get; set; }
        public IList<Tkt_OrderModel> TktOrderModelList { get; set; }
        public IList<Tkt_OrderDetailModel> TktOrderDetailModels { get; set; }
        public Tkt_OrderModel tkt_orderModel { get; set; }
    }

    /// <summary>
    /// 门票价格
    /// </summary>
    public class OnLinePiaoQModel
    {
        public decimal? AuditPrice { get; set; }
        public decimal? ChildPrice { get; set; }
        public decimal? OtherPrice { get; set; }
        public string OtherName { get; set; }
        public decimal? Cost { get; set; }
    }
}
