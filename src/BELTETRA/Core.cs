/*
 * Shared web-tier helpers: the signed-in member kept in ASP.NET session, PostgreSQL connections
 * from the "Piao" connection string, per-type serial numbers, lenient conversions that fall back
 * to defaults, an error log, a month calendar and AES decryption keyed from appSettings. Each
 * DBTools call opens its own connection, so GetSeqNo with a date uses two. Session and hosting
 * helpers need a live ASP.NET request or host.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;
using BELTETRA.Model.Hotel;
using Dapper;
using Npgsql;

namespace BELTETRA.Core
{
    /// <summary>
    /// 当前访问者的上下文(保存在会话中)
    /// </summary>
    public class GlobalContext
    {
        /// <summary>
        /// Holds no state itself; the property reads the session of whichever request is current.
        /// </summary>
        public static GlobalContext Current { get; } = new GlobalContext();

        /// <summary>
        /// 在线会员信息
        /// </summary>
        public MemberInfo memberOnlineInfo
        {
            // Returns null when nothing is stored or the stored object is not a MemberInfo; throws
            // if there is no current request or session.
            get { return HttpContext.Current.Session["memberOnlineInfo"] as MemberInfo; }
            set { HttpContext.Current.Session["memberOnlineInfo"] = value; }
        }
    }

    /// <summary>
    /// 在线会员
    /// </summary>
    [Serializable]
    public class MemberInfo
    {
        public string AccountId { get; set; }
        public long memberId { get; set; }
        public string LoginName { get; set; }
        public string CnName { get; set; }
    }

    /// <summary>
    /// 数据库工具
    /// </summary>
    public static class DBTools
    {
        /// <summary>
        /// 新的数据库连接
        /// </summary>
        public static IDbConnection Open()
        {
            return new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Piao"].ConnectionString);
        }

        /// <summary>
        /// 数据库时间
        /// </summary>
        public static DateTime GetSysDate()
        {
            // Uses the database clock, so dated serial numbers follow the database server rather
            // than the web server.
            using (var c = Open())
                return c.ExecuteScalar<DateTime>("select localtimestamp");
        }

        /// <summary>
        /// 流水号：前缀 + 日期(flag为"1"时) + 该类型的计数
        /// </summary>
        public static string GetSeqNo(string type, string prefix, string flag)
        {
            using (var c = Open())
            {
                // The first call for a type inserts 1 and later calls add 1 and return the new
                // value; being one upsert statement, concurrent callers get distinct values.
                long no = c.ExecuteScalar<long>("insert into seqno(type, val) values(@type, 1) on conflict(type) do update set val = seqno.val + 1 returning val", new { type });
                // Example: prefix "MP", flag "0", counter 42 gives "MP000042"; flag "1" adds
                // yyyyMMdd after the prefix. Counts past six digits grow longer rather than being
                // cut.
                return prefix + (flag == "1" ? GetSysDate().ToString("yyyyMMdd") : "") + no.ToString("D6");
            }
        }
    }

    /// <summary>
    /// 类型转换
    /// </summary>
    public static class Convertor
    {
        public static int ToInt(object value)
        {
            int result;
            // Null, empty or unparsable input leaves result at 0; parsing uses the current
            // culture.
            int.TryParse(Convert.ToString(value), out result);
            return result;
        }

        public static decimal ToDecimal(object value)
        {
            return ToDecimal(value, 0);
        }

        public static decimal ToDecimal(object value, decimal defaultValue)
        {
            decimal result;
            // Invariant culture with NumberStyles.Number, so "1,234.5" gives 1234.5 on any server
            // locale; failures return defaultValue.
            return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static DateTime ToDateTime(object value)
        {
            DateTime result;
            // Failure leaves DateTime.MinValue; parsing follows the current culture's date
            // formats.
            DateTime.TryParse(Convert.ToString(value), out result);
            return result;
        }
    }

    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// 写错误日志(App_Data/error.log)
        /// </summary>
        public static void WriteErrorLog(this Exception ex)
        {
            // Appends local server time, a tab and the full exception text with its stack trace;
            // the file is created if absent but App_Data must exist.
            File.AppendAllText(HostingEnvironment.MapPath("~/App_Data/error.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + ex + "\n");
        }
    }
}

namespace BELTETRA.Core.Tools
{
    /// <summary>
    /// 日历
    /// </summary>
    public class DateBuild
    {
        /// <summary>
        /// 该月的每一天
        /// </summary>
        public System.Collections.Generic.List<DateModel> GetMouth(DateTime month)
        {
            // Only the year and month of the argument count; a leap-year February gives 29
            // entries, each with Price null.
            return Enumerable.Range(1, DateTime.DaysInMonth(month.Year, month.Month))
                .Select(d => new DateModel { Date = new DateTime(month.Year, month.Month, d) }).ToList();
        }
    }

    /// <summary>
    /// 加解密(AES，密钥在Web.config的SecurityKey)
    /// </summary>
    public static class Security
    {
        public static string ToDecrypt(string text)
        {
            using (var aes = Aes.Create())
            {
                // The same bytes become both IV and key, so SecurityKey must encode to exactly 16
                // UTF-8 bytes, the AES block size; any other length throws. CBC mode and PKCS7
                // padding are the defaults used.
                aes.Key = aes.IV = Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["SecurityKey"]);
                byte[] data = Convert.FromBase64String(text);
                // Bad Base64, a wrong key or bad padding throws instead of returning.
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}

namespace BELTETRA.Core.Web
{
    /// <summary>
    /// 登录Cookie
    /// </summary>
    public static class OperateCookies
    {
        public const string cookieName = "BELTETRAMember";
    }
}
