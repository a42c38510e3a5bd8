/*
 * Plain data classes with no behaviour, filled and read by code elsewhere. DescriptionModel nests
 * a price block (OnLinePiaoQModel) and a list of SuitQuotaModel rows; Tkt_OrderModel,
 * Tkt_OrderDetailModel and OrdersModel each carry an OrderNo string. DateModel rows are what
 * DateBuild.GetMouth produces, and DateCollection groups them by month. Nullable members and
 * references default to null, so readers must check before use.
 */
using System;
using System.Collections.Generic;
using BELTETRA.QModel.MenPiao;

namespace BELTETRA.Model.MenPiao
{
    /// <summary>
    /// 门票(景点)
    /// </summary>
    public class DescriptionModel
    {
        public int ID { get; set; }
        public string TicketCode { get; set; }
        public string Name { get; set; }
        public string Area { get; set; }
        public string Tags { get; set; }
        /// <summary>
        /// Nullable: null means no value was set, which is distinct from 0.
        /// </summary>
        public int? TiQianDays { get; set; }
        /// <summary>
        /// An int flag rather than a bool; nothing in this class restricts its values.
        /// </summary>
        public int IsSuit { get; set; }
        public decimal? ReturnReward { get; set; }
        public decimal? MarketPrice { get; set; }
        public decimal? SellPrice { get; set; }
        /// <summary>
        /// Null until assigned; reading prices needs a null check on this object and on each
        /// nullable price inside it.
        /// </summary>
        public OnLinePiaoQModel OnLinePiaoQModel { get; set; }
        public IList<SuitQuotaModel> SuitQuotaModel { get; set; }
    }

    /// <summary>
    /// 套票配额
    /// </summary>
    public class SuitQuotaModel
    {
        public string TicketCode { get; set; }
        public string ChildCode { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Held as text while ProfitRatio is decimal, so arithmetic needs a conversion such as
        /// Convertor.ToDecimal, which yields 0 on bad input.
        /// </summary>
        public string Cost { get; set; }
        public decimal? ProfitRatio { get; set; }
    }

    /// <summary>
    /// 门票订单
    /// </summary>
    public class Tkt_OrderModel
    {
        public string TicketOrderNo { get; set; }
        public string OrderNo { get; set; }
        public string TicketCode { get; set; }
        public string ParentTicketCode { get; set; }
        /// <summary>
        /// Status and mode fields in this class are plain ints with no enum, so their allowed codes
        /// are not fixed by this type.
        /// </summary>
        public int FromType { get; set; }
        public string AccountId { get; set; }
        public int ReceiveMode { get; set; }
        public string Name { get; set; }
        public int ReceiveStatus { get; set; }
        public int PayStatus { get; set; }
        public int ReceiveWay { get; set; }
        public int PageCount { get; set; }
        public int IsUsed { get; set; }
        public int IsParent { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime UseDate { get; set; }
        public decimal Amount { get; set; }
        public decimal Cost { get; set; }
        public decimal Rebate { get; set; }
        public decimal Award { get; set; }
        public decimal Profit { get; set; }
        public int PaySuccess { get; set; }
        public string LinkMan { get; set; }
        public string OrderMobile { get; set; }
    }

    /// <summary>
    /// 门票订单明细
    /// </summary>
    public class Tkt_OrderDetailModel
    {
        public string OrderNo { get; set; }
        public string OrderDetailCode { get; set; }
        public string PersonType { get; set; }
        public int PageCount { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
        public decimal Cost { get; set; }
        public decimal TotalCost { get; set; }
    }
}

namespace BELTETRA.Model.Common
{
    /// <summary>
    /// 订单
    /// </summary>
    public class OrdersModel
    {
        public string OrderNo { get; set; }
        public decimal TolRe { get; set; }
        public decimal TolDue { get; set; }
        /// <summary>
        /// An int here, while the order classes above hold LinkMan as a string; copying between
        /// them needs a conversion.
        /// </summary>
        public int LinkMan { get; set; }
        public string LinkNum { get; set; }
        public string LinkManName { get; set; }
        public int LinkType { get; set; }
        public int State { get; set; }
        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// 分页列表
    /// </summary>
    public class PagedList<T> : List<T>
    {
        /// <summary>
        /// Separate from List.Count: Count is the items held and TotalCount is whatever the filler
        /// sets, so the two can differ.
        /// </summary>
        public int TotalCount { get; set; }
    }
}

namespace BELTETRA.Model.Hotel
{
    /// <summary>
    /// 日历(一个月)
    /// </summary>
    public class DateCollection
    {
        /// <summary>
        /// The neighbouring year and month values are plain settable ints; nothing here computes
        /// them, so the caller must keep, e.g., December's next month and next year consistent.
        /// </summary>
        public int LastYear { get; set; }
        public int Year { get; set; }
        public int NextYear { get; set; }
        public int LastMouth { get; set; }
        public int Mouth { get; set; }
        public int NextMouth { get; set; }
        public List<DateModel> list { get; set; }
    }

    /// <summary>
    /// 日历中的一天
    /// </summary>
    public class DateModel
    {
        public DateTime Date { get; set; }
        /// <summary>
        /// Null when no price is set for that day; GetMouth leaves it null.
        /// </summary>
        public decimal? Price { get; set; }
    }
}

namespace BELTETRA.Model.Other
{
    /// <summary>
    /// 主题
    /// </summary>
    public class ThemeModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}

namespace BELTETRA.Model.Member
{
    /// <summary>
    /// 会员
    /// </summary>
    public class MemberModel
    {
        public long MemberId { get; set; }
        public string AccountId { get; set; }
        public string CnName { get; set; }
        public string LoginMobile { get; set; }
        /// <summary>
        /// Decimal rather than integer, so fractional amounts can be held.
        /// </summary>
        public decimal Points { get; set; }
    }
}

namespace BELTETRA.Model.Message
{
    /// <summary>
    /// 短信
    /// </summary>
    public class MessageModel
    {
        public string AppId { get; set; }
        public string MsgContent { get; set; }
        public string MobileNo { get; set; }
    }
}
