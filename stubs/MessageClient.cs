// 替身(stand-in)：短信网关客户端 BELTETRA.Message.Client。不发短信，
// 把每条短信(时间、手机号、内容)追加到 Web.config 的 SmsFile 所指的文件。
using System;
using System.Configuration;
using System.IO;
using System.Web.Hosting;

namespace BELTETRA.Message
{
    public class Client
    {
        public void sendSMSForClient(string appId, string content, string mobile)
        {
            File.AppendAllText(HostingEnvironment.MapPath(ConfigurationManager.AppSettings["SmsFile"]),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + mobile + "\t" + content + "\n");
        }
    }
}
