/*
 * Tests booking and payment end to end against the running site, sending requests as a logged-in
 * test member and checking saved rows directly in PostgreSQL. It reuses the cookie-less,
 * non-redirecting HttpClient and Get helper from CatalogueTests, so Send attaches the login and
 * session cookies by hand. Book posts an order and takes its number from the redirect. Sql, Points
 * and Paid read the rows that the assertions compare.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;
using static BELTETRA.Tests.CatalogueTests;

namespace BELTETRA.Tests
{
    /// <summary>
    /// 预订与支付：通过已启动的站点，订单从数据库核对
    /// </summary>
    public class BookingTests
    {
        /// <summary>
        /// 会员李四的登录Cookie和会话(经Header登录)
        /// </summary>
        private static readonly string Member = Login();

        /// <summary>
        /// The login cookie carries the encrypted account and member ids. Requesting Header with it
        /// returns a session cookie, of which only the name=value part before the first ';' is
        /// kept. Both are joined into the single Cookie value that every Send reuses.
        /// </summary>
        private static string Login()
        {
            string cookie = "BELTETRAMember=AccountId=" + Encrypt("1011000001") + "&memberId=" + Encrypt("1011000001");
            var request = new HttpRequestMessage(HttpMethod.Get, "Header");
            request.Headers.Add("Cookie", cookie);
            return cookie + "; " + Http.SendAsync(request).Result.Headers.GetValues("Set-Cookie").First(c => c.StartsWith("ASP.NET_SessionId")).Split(';')[0];
        }

        /// <summary>
        /// 以会员李四请求，有表单时POST
        /// </summary>
        private static HttpResponseMessage Send(string url, string form = null)
        {
            var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (form != null)
                request.Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
            request.Headers.Add("Cookie", Member);
            return Http.SendAsync(request).Result;
        }

        private static string Sql(string sql, string orderNo = "")
        {
            // The order number is bound as @o even for queries that ignore it. A null or DBNull
            // result comes back as an empty string.
            using (var c = new NpgsqlConnection("Host=127.0.0.1;Database=piao;Username=piao;Password=piao"))
            {
                c.Open();
                var command = new NpgsqlCommand(sql, c);
                command.Parameters.AddWithValue("o", orderNo);
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        private static string Points()
        {
            return Sql("select points from member where memberid = 1011000001");
        }

        /// <summary>
        /// 订单状态和门票订单最小的支付状态，如"2 1"
        /// </summary>
        private static string Paid(string orderNo)
        {
            // min(paystatus) is 1 only when every ticket order is paid, so "2 1" means state 2
            // with all ticket orders paid, while "0 0" means neither.
            return Sql("select state || ' ' || min(paystatus) from orders join tkt_order using (orderno) where orderno = @o group by state", orderNo);
        }

        /// <summary>
        /// 下单，返回订单号(出错时为空)
        /// </summary>
        private static string Book(int id, string persons, int reward)
        {
            // Persons are "type,count" pairs separated by '|'. A refused booking has no Location
            // header, so the regex fails and an empty string is returned.
            var response = Send("InputOrderData", "Id=" + id + "&PlayDate=" + DateTime.Today.AddDays(5).ToString("yyyy-MM-dd") + "&PaymentType=1&AlreadyReward=" + reward + "&BookPersonInforamtion=" + persons + "|");
            return Regex.Match(response.Headers.Location?.ToString() ?? "", "/Piao/booking\\?ordersNo=(\\d+)$").Groups[1].Value;
        }

        [Fact]
        public void DetailShowsTheCalendarAndSavesTheVisit()
        {
            DateTime first = DateTime.Today.AddDays(2);
            var response = Http.GetAsync("detail?Id=4").Result;
            string html = response.Content.ReadAsStringAsync().Result;
            // The first date offered is two days ahead at 190.00, and the day before it has no
            // input at all.
            Assert.Contains("value=\"" + first.ToString("yyyy-MM-dd") + "\" />" + first.Day + " ￥190.00", html);
            Assert.DoesNotContain("value=\"" + first.AddDays(-1).ToString("yyyy-MM-dd") + "\"", html);
            Assert.Contains("Ticketliulan4=4%2c32=", response.Headers.GetValues("Set-Cookie").Last());
            Assert.Contains("推荐景点", Get("detail"));
            // With an XMLHttpRequest header, only the calendar fragment comes back, without a page
            // title.
            string calendar = Get("detail?Id=4", "X-Requested-With", "XMLHttpRequest");
            Assert.Contains("￥190.00", calendar);
            Assert.DoesNotContain("<title>", calendar);
        }

        [Fact]
        public void HistoryListsSixVisitedTicketsOnce()
        {
            // The default handler keeps cookies between visits. Eight visits covering seven
            // distinct ids must yield exactly six links, each shown once.
            var visitor = new HttpClient { BaseAddress = Http.BaseAddress };
            foreach (int id in new[] { 1, 2, 3, 4, 5, 6, 7, 1 })
                visitor.GetAsync("detail?Id=" + id).Wait();
            var names = Regex.Matches(visitor.GetStringAsync("HistoryPiao").Result, "/Piao/detail/(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(6, names.Count);
            Assert.Equal(6, names.Distinct().Count());
        }

        [Fact]
        public void CheckShowsPersonsPointsAndTodayByDefault()
        {
            // "1,2|2,1|" asks for two of type 1 and one of type 2. Without BookNum, the page shows
            // the error text.
            string html = Send("check", "Id=1&BookNum=1,2|2,1|").Content.ReadAsStringAsync().Result;
            Assert.Contains("游玩日期 " + DateTime.Today.ToShortDateString(), html);
            Assert.Contains("成人2人", html);
            Assert.Contains("可用积分 " + Points(), html);
            Assert.Contains("name=\"BookPersonInforamtion\" value=\"1,2|2,1|\"", html);
            Assert.Contains("出错了", Send("check", "Id=1").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void PlainTicketOrderFollowsThePriceRules()
        {
            // Two adults for 320.00 plus one child for 80.00 make 400.00; 20.00 of points leaves
            // 380.00 to pay. Without the member cookie, the same page fails.
            string orderNo = Book(1, "1,2|2,1", 20);
            Assert.Contains("金额 ￥400.00 积分抵扣 ￥20.00 应付 ￥380.00", Get("booking?ordersNo=" + orderNo, "Cookie", Member));
            Assert.Contains("出错了", Get("booking?ordersNo=" + orderNo));
            // Only the parent row carries amount, rebate and award, but both rows show cost 225.00
            // and profit 155.00, which is 400.00 - 225.00 - 20.00.
            Assert.Equal("1:400.00:225.00:20.00:15.00:155.00 0:0.00:225.00:0.00:0.00:155.00",
                Sql("select string_agg(concat_ws(':', isparent, amount, cost, rebate, award, profit), ' ' order by ticketorderno) from tkt_order where orderno = @o", orderNo));
            Assert.Equal("成人票:2:320.00:150.00 小孩票:1:80.00:75.00",
                Sql("select string_agg(concat_ws(':', persontype, pagecount, amount, totalcost), ' ' order by orderdetailcode) from tkt_orderdetail where orderno = @o", orderNo));
            Assert.Equal("400.00:225.00:1011000001:李四:13900000000", Sql("select concat_ws(':', tolre, toldue, linkman, linkmanname, linknum) from orders where orderno = @o", orderNo));
        }

        [Fact]
        public void SuitTicketGetsAChildOrderPerQuota()
        {
            string orderNo = Book(7, "1,2", 0);
            // The parent row takes the 300.00 amount and the whole 220.00 cost. Each quota adds a
            // zero-amount child row, and their costs of 120.00 and 100.00 sum to that 220.00.
            Assert.Equal("T0007:300.00:220.00 T0007-1:0.00:120.00 T0007-2:0.00:100.00",
                Sql("select string_agg(concat_ws(':', ticketcode, amount, cost), ' ' order by ticketorderno) from tkt_order where orderno = @o", orderNo));
        }

        [Fact]
        public void PayToSendsWhatIsLeftToTheGateway()
        {
            // One adult costs 160.00, and 60 points leave 100.00 as total_fee. The order stays in
            // state 0 until the gateway returns.
            string orderNo = Book(1, "1,1", 60);
            string location = Send("PayTo?orderNo=" + orderNo).Headers.Location.ToString();
            Assert.StartsWith("https://pay.payment-gateway.example/PayMent.aspx?orderNo=" + orderNo + "&", location);
            Assert.Contains("&total_fee=100.00&", location);
            Assert.Equal("0", Sql("select state from orders where orderno = @o", orderNo));
        }

        [Fact]
        public void PayToWithPointsCoveringTheAmountPaysTheOrder()
        {
            // Points are read first because other tests spend them too. Here 80 points cover the
            // whole ticket, so PayTo pays without the gateway, and a booking asking for 301 points
            // is refused. Paying twice must still deduct only once.
            decimal points = decimal.Parse(Points());
            string orderNo = Book(2, "1,1", 80);
            Assert.Equal("", Book(1, "1,2", 301));
            Assert.Equal("/Piao/PaySuccess?orderNo=" + orderNo + "&payType=1", Send("PayTo?orderNo=" + orderNo).Headers.Location.ToString());
            Send("PayTo?orderNo=" + orderNo);
            Assert.Equal("2 1", Paid(orderNo));
            Assert.Equal(points - 80, decimal.Parse(Points()));
            Assert.Contains("13900000000\t李四您好，您的订单（" + orderNo + "）已付款成功！", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../src/online/mdwww/App_Data/sms.log")));
        }

        [Fact]
        public void GatewayReturnPaysTheOrder()
        {
            string orderNo = Book(1, "1,1", 0);
            // Without the member cookie, the return shows the error and leaves the order at "0 0".
            Assert.Contains("出错了", Http.GetAsync("PayTo?Type=1&OrderNo='" + orderNo + "'").Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("0 0", Paid(orderNo));
            Assert.Equal("/Piao/PaySuccess?orderNo=" + orderNo + "&payType=1", Send("PayTo?Type=1&OrderNo='" + orderNo + "'").Headers.Location.ToString());
            Assert.Equal("2 1", Paid(orderNo));
        }

        [Fact]
        public void PaySuccessShowsWhetherPaid()
        {
            Assert.Contains("订单 1 已支付", Get("PaySuccess?orderNo=1&payType=1"));
            Assert.Contains("订单 2 未支付", Get("PaySuccess?orderNo=2&payType=0"));
        }
    }
}
