/*
 * Reads the ticket catalogue and writes and settles ticket orders in PostgreSQL through Dapper.
 * Each method opens its own connection with DBTools.Open and disposes it before returning. The
 * list reads share one private helper that appends a fixed where fragment and binds the caller's
 * query model by property name. Orders, ticket orders and details are inserted in one transaction,
 * read back only for the logged-in member, and marked paid with points deducted once. The Proxy
 * and System parts look members up and check that an account and member id belong together.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BELTETRA.Core;
using BELTETRA.Model.Common;
using BELTETRA.Model.Hotel;
using BELTETRA.Model.MenPiao;
using BELTETRA.Model.Member;
using BELTETRA.Model.Other;
using BELTETRA.QModel.MenPiao;
using Dapper;

namespace BELTETRA.Biz.MenPiao
{
    /// <summary>
    /// 门票查询接口
    /// </summary>
    public interface IOnLineDescriptionService
    {
        IList<DescriptionModel> GetRecommendTicketByArea(OnLineDescriptionQModel qModel);
        IList<DescriptionModel> GetHotTicket(OnLineDescriptionQModel qModel);
        IList<DescriptionModel> GetSpecialTicket(OnLineDescriptionQModel qModel);
        IList<ThemeModel> GetCommTheme();
        PagedList<DescriptionModel> GetPagedDescriptions(OnLineDescriptionQModel qModel);
        DescriptionModel GetDescriptionModelById(OnLineDescriptionQModel qModel);
        DescriptionModel GetDescriptionModelInformationById(TicketOrderQModel qModel);
        DescriptionModel GetDescriptionModelByCode(OnLineDescriptionQModel qModel);
        List<DateCollection> GetPriceByDate(List<DateCollection> list, int id, int tiQianDays);
    }

    /// <summary>
    /// 门票订单接口
    /// </summary>
    public interface IOnLineMenPiaoOrderManagerService
    {
        void AddPiaoOrder(TicketOrderQModel qModel);
        Tkt_OrderModel GetOrderInformation(string orderNo);
        void UpdateOrderInformationByPay(Tkt_OrderModel model, int state, string accountId);
    }

    /// <summary>
    /// 门票查询(PostgreSQL)
    /// </summary>
    public class OnLineDescriptionService : IOnLineDescriptionService
    {
        private static IList<DescriptionModel> Query(string where, object param)
        {
            using (var c = DBTools.Open())
                return c.Query<DescriptionModel>("select * from ticket where " + where + " order by id", param).ToList();
        }

        public IList<DescriptionModel> GetRecommendTicketByArea(OnLineDescriptionQModel qModel)
        {
            return Query("isrecommend = '1' and area = @AreaCode", qModel);
        }

        public IList<DescriptionModel> GetHotTicket(OnLineDescriptionQModel qModel)
        {
            return Query("ishot = @IsHot", qModel);
        }

        public IList<DescriptionModel> GetSpecialTicket(OnLineDescriptionQModel qModel)
        {
            return Query("islow = @IsLow", qModel);
        }

        public IList<ThemeModel> GetCommTheme()
        {
            using (var c = DBTools.Open())
                return c.Query<ThemeModel>("select * from theme order by id").ToList();
        }

        /// <summary>
        /// 按名称、标签、区域、最高价查询一页
        /// </summary>
        public PagedList<DescriptionModel> GetPagedDescriptions(OnLineDescriptionQModel qModel)
        {
            // Each condition is skipped when its parameter is null, so an empty form matches every
            // ticket. Name and tags match as substrings, built with PostgreSQL's || operator, and
            // price is an upper bound. The page query and the count share this fragment, so
            // TotalCount covers all matches, not just one page.
            const string where = " from ticket where (@Name is null or name like '%' || @Name || '%') and (@Tags is null or tags like '%' || @Tags || '%')"
                + " and (@AreaCode is null or area = @AreaCode) and (@SellPrice is null or sellprice <= @SellPrice)";
            var paged = qModel.PagedSetting;
            // Skip turns the 1-based page into an offset: PageIndex 2 with PageSize 2 gives offset
            // 2, so the page starts at the third row. PageIndex 0 gives a negative offset, which
            // PostgreSQL rejects with an error.
            var param = new { qModel.Name, qModel.Tags, qModel.AreaCode, qModel.SellPrice, paged.PageSize, Skip = (paged.PageIndex - 1) * paged.PageSize };
            using (var c = DBTools.Open())
            {
                var list = new PagedList<DescriptionModel>();
                list.AddRange(c.Query<DescriptionModel>("select *" + where + " order by id limit @PageSize offset @Skip", param));
                list.TotalCount = c.ExecuteScalar<int>("select count(*)" + where, param);
                return list;
            }
        }

        public DescriptionModel GetDescriptionModelById(OnLineDescriptionQModel qModel)
        {
            // First throws when no ticket has that id, so callers get an exception, not null.
            return Query("id = @id", new { id = Convertor.ToInt(qModel.Id) }).First();
        }

        /// <summary>
        /// 门票及其价格、套票配额
        /// </summary>
        public DescriptionModel GetDescriptionModelInformationById(TicketOrderQModel qModel)
        {
            using (var c = DBTools.Open())
            {
                // Dapper multi-mapping splits each row at an auditprice column, and the price
                // columns from there on become the OnLinePiaoQModel attached to the ticket. First
                // throws when the id matches nothing.
                DescriptionModel model = c.Query<DescriptionModel, OnLinePiaoQModel, DescriptionModel>(
                    "select *, auditprice, childprice, otherprice, othername, cost from ticket where id = @id",
                    (ticket, price) => { ticket.OnLinePiaoQModel = price; return ticket; }, new { id = Convertor.ToInt(qModel.Id) }, splitOn: "auditprice").First();
                // Quotas are looked up by the ticket's code, not its id, and ordered by childcode.
                // A ticket with no quota rows gets an empty list.
                model.SuitQuotaModel = c.Query<SuitQuotaModel>("select * from suit_quota where ticketcode = @TicketCode order by childcode", new { model.TicketCode }).ToList();
                return model;
            }
        }

        public DescriptionModel GetDescriptionModelByCode(OnLineDescriptionQModel qModel)
        {
            return Query("ticketcode = @TicketCode", qModel).First();
        }

        /// <summary>
        /// 每天的价格，今天+提前天数之前的日期不可订(无价格)
        /// </summary>
        public List<DateCollection> GetPriceByDate(List<DateCollection> list, int id, int tiQianDays)
        {
            using (var c = DBTools.Open())
            {
                // Only dates from today plus tiQianDays onward are loaded, so with tiQianDays 2
                // neither today nor tomorrow can get a price. ToDictionary throws if one playdate
                // has two prices.
                var prices = c.Query<DateModel>("select playdate as date, price from ticket_price where ticketid = @id and playdate >= current_date + @tiQianDays", new { id, tiQianDays })
                    .ToDictionary(d => d.Date, d => d.Price);
                // Every day in every group of the caller's list is overwritten in place, with null
                // for dates that have no price. The same list is then returned.
                foreach (var day in list.SelectMany(m => m.list))
                    day.Price = prices.ContainsKey(day.Date) ? prices[day.Date] : null;
            }
            return list;
        }
    }

    /// <summary>
    /// 门票订单(PostgreSQL)
    /// </summary>
    public class OnLineMenPiaoOrderManagerService : IOnLineMenPiaoOrderManagerService
    {
        private static void Insert<T>(IDbConnection c, IDbTransaction t, string table, IEnumerable<T> rows, params string[] skip)
        {
            // Columns are all public properties of T except the skipped names, so each remaining
            // property name must match a column. Skip drops properties with no column, such as
            // LinkMan and OrderMobile, which GetOrderInformation fills from orders.
            var names = typeof(T).GetProperties().Select(p => p.Name).Except(skip).ToList();
            c.Execute("insert into " + table + "(" + string.Join(",", names) + ") values(@" + string.Join(",@", names) + ")", rows, t);
        }

        /// <summary>
        /// 保存订单、门票订单和明细(一个事务)
        /// </summary>
        public void AddPiaoOrder(TicketOrderQModel qModel)
        {
            using (var c = DBTools.Open())
            {
                c.Open();
                using (var t = c.BeginTransaction())
                {
                    // The order row goes in before its ticket orders and details. If any insert
                    // throws, the transaction is disposed without Commit and rolled back, so no
                    // partial order is left.
                    Insert(c, t, "orders", new[] { qModel.ordersModel });
                    Insert(c, t, "tkt_order", qModel.TktOrderModelList, "PaySuccess", "LinkMan", "OrderMobile");
                    Insert(c, t, "tkt_orderdetail", qModel.TktOrderDetailModels);
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// 当前会员订单的主门票订单，带联系人和手机
        /// </summary>
        public Tkt_OrderModel GetOrderInformation(string orderNo)
        {
            using (var c = DBTools.Open())
                return c.QueryFirst<Tkt_OrderModel>("select t.*, o.linkmanname as linkman, o.linknum as ordermobile from tkt_order t join orders o on o.orderno = t.orderno where t.orderno = @orderNo and t.isparent = 1 and o.linkman = @memberId",
                    new { orderNo, GlobalContext.Current.memberOnlineInfo?.memberId });
        }

        /// <summary>
        /// 支付后：扣除会员积分(订单尚未是该状态时)，订单状态、门票订单已付
        /// </summary>
        public void UpdateOrderInformationByPay(Tkt_OrderModel model, int state, string accountId)
        {
            using (var c = DBTools.Open())
                c.Execute("update member set points = points - @Rebate where accountid = @accountId and exists (select 1 from orders where orderno = @OrderNo and state <> @state);"
                    + " update orders set state = @state where orderno = @OrderNo; update tkt_order set paystatus = 1 where orderno = @OrderNo", new { state, model.OrderNo, model.Rebate, accountId });
        }
    }
}

namespace BELTETRA.Biz.Proxy
{
    /// <summary>
    /// 会员代理
    /// </summary>
    public class MemberProxy
    {
        public static MemberProxy Current { get; } = new MemberProxy();

        public MemberModel GetMemberByMemberId(string memberId)
        {
            using (var c = DBTools.Open())
                return c.QueryFirst<MemberModel>("select * from member where memberid = @id", new { id = long.Parse(memberId) });
        }
    }
}

namespace BELTETRA.Biz.System
{
    /// <summary>
    /// 会员账号接口
    /// </summary>
    public interface IUserAccountService
    {
        bool CheckCookies(string accountId, long memberId);
    }

    /// <summary>
    /// 会员账号(PostgreSQL)
    /// </summary>
    public class UserAccountService : IUserAccountService
    {
        /// <summary>
        /// 账号与会员号属于同一会员
        /// </summary>
        public bool CheckCookies(string accountId, long memberId)
        {
            using (var c = DBTools.Open())
                return c.ExecuteScalar<long>("select count(*) from member where accountid = @accountId and memberid = @memberId", new { accountId, memberId }) > 0;
        }
    }
}
