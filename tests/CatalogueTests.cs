using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BELTETRA.Tests
{
    /// <summary>
    /// 门票目录：通过已启动的站点(http://127.0.0.1:8080)
    /// </summary>
    public class CatalogueTests
    {
        /// <summary>
        /// Cookies are off and redirects are not followed, so a request sends only the headers a
        /// test adds, and redirects stay readable in Location.
        /// </summary>
        internal static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080/Piao/") };

        internal static string Get(string url, string header = null, string value = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // TryAddWithoutValidation passes raw Cookie or X-Requested-With values without parsing
            // them.
            if (header != null)
                request.Headers.TryAddWithoutValidation(header, value);
            return Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// 页面中的门票名称
        /// </summary>
        internal static string Names(string html)
        {
            // Names are the texts of links to /Piao/detail/{id}, joined with commas in page order.
            return string.Join(",", Regex.Matches(html, "/Piao/detail/\\d+\">([^<]+)<").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void IndexRendersItsParts()
        {
            string html = Get("Index");
            foreach (var part in new[] { "未登录", "name=\"SellPrice\"", "精彩推荐", "景点导航", "公告", "推荐景点", "热门景点", "主题游乐", "主题游玩", "团购特卖" })
                Assert.Contains(part, html);
        }

        [Fact]
        public void SearchFormQueriesByEachField()
        {
            string html = Get("PiaoIndexSearch");
            Assert.Contains("action=\"/Piao/query\"", html);
            foreach (var field in new[] { "Name", "AreaCode", "Tags", "SellPrice" })
                Assert.Contains("name=\"" + field + "\"", html);
        }

        [Fact]
        public void RecommendListsTheRecommendedOfEachArea()
        {
            // Splitting on <h4> leaves the text before the first area at index 0, so the areas
            // start at index 1.
            string[] areas = Regex.Split(Get("PiaoRecommend"), "<h4>");
            Assert.Equal("峨眉山,乐山大佛", Names(areas[1]));
            Assert.Equal("九寨沟,黄龙温泉", Names(areas[2]));
            Assert.Equal("都江堰,青城山都江堰联票", Names(areas[3]));
        }

        [Fact]
        public void HotAndSpecialListTheirMarkedTickets()
        {
            Assert.Equal("峨眉山", Names(Get("PiaoHot")));
            Assert.Equal("黄龙温泉", Names(Get("PiaoSpecial")));
        }

        [Fact]
        public void ThemesLinkToQueryByTag()
        {
            Assert.Contains("<a href=\"/Piao/query?Tags=%E6%B8%A9%E6%B3%89\">温泉</a>", Get("PiaoTheme"));
        }

        [Fact]
        public void StaticPartsAnswer()
        {
            foreach (var part in new[] { "PiaoNotice", "PlayTheme", "PiaoFalsh", "PiaoCorrelation" })
                Assert.Contains("<h3>", Get(part));
            Assert.Contains("/Piao/query?AreaCode=33", Get("PiaoNavigation"));
        }

        [Theory]
        [InlineData("Name=%E5%B1%B1", "峨眉山,乐山大佛,青城山都江堰联票")]
        [InlineData("Tags=%E5%8F%A4%E8%BF%B9", "乐山大佛,都江堰,青城山都江堰联票")]
        [InlineData("AreaCode=32", "九寨沟,黄龙温泉")]
        [InlineData("SellPrice=80", "乐山大佛,都江堰")]
        public void QueryFiltersByEachField(string filter, string names)
        {
            string html = Get("query?" + filter);
            Assert.Equal(names, Names(html));
            // The count line must equal the number of names listed.
            Assert.Contains("共 " + names.Split(',').Length + " 个景点", html);
        }

        [Fact]
        public void QueryPagesAndCountsAll()
        {
            // Area 31 has three tickets. Page 2 of size 2 skips two and shows the third alone,
            // while the total still counts all three.
            string html = Get("query?AreaCode=31&PagedSetting.PageSize=2&PagedSetting.PageIndex=2");
            Assert.Equal("欢乐谷", Names(html));
            Assert.Contains("共 3 个景点", html);
            Assert.Contains("value=\"2\">2</button>", html);
        }

        [Fact]
        public void AjaxQueryGetsTheListAlone()
        {
            string html = Get("query?AreaCode=32", "X-Requested-With", "XMLHttpRequest");
            Assert.Equal("九寨沟,黄龙温泉", Names(html));
            Assert.DoesNotContain("<title>", html);
        }

        [Fact]
        public void BadPageIndexShowsTheError()
        {
            // PageIndex 0 yields a negative OFFSET, and the error page shows PostgreSQL's message.
            string html = Get("query?PagedSetting.PageIndex=0");
            Assert.Contains("出错了", html);
            Assert.Contains("OFFSET must not be negative", html);
        }

        internal static string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            {
                // The same 16 UTF-8 bytes serve as both key and IV, giving AES-128 in .NET's
                // default CBC mode with PKCS7 padding, and the output is Base64-encoded.
                aes.Key = aes.IV = Encoding.UTF8.GetBytes("BELTETRA-Piao-16");
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        [Theory]
        [InlineData("1011000000", "您好，ZhangSan")]
        [InlineData("1011000001", "未登录")]
        public void HeaderShowsTheMemberOfAValidLoginCookie(string memberId, string shown)
        {
            // Without a cookie the header shows the logged-out text. With a cookie, the name
            // appears only when both encrypted ids belong to the same member.
            Assert.Contains("未登录", Get("Header"));
            string cookie = "BELTETRAMember=AccountId=" + Encrypt("1011000000") + "&memberId=" + Encrypt(memberId) + "&LoginName=zs&CnName=ZhangSan";
            Assert.Contains(shown, Get("Header", "Cookie", cookie));
        }
    }
}
