using System;
using System.Linq;
using com.welrarex.opensdk;
using System.IO;
using System.Configuration;
using com.welrarex.opensdk.util;
using System.Web;

namespace WelraRexApi
{
    /// <summary>
    /// 四川农信支付核心类
    /// </summary>
    public class WelraRexCore
    {
        private static readonly object Sync = new object();
        /// <summary>
        /// 向四川农信POST字符串
        /// </summary>
        public static Tuple<string, string, string> GetPostPayData(string strBodyData, string APPID, string APPSECRET, string OPENEPUBK, string APPDPRIK, string OPENVPUBK, string APPSPRIK)
        {
            // Every call builds its SDK instance from the six credentials passed in, so one
            // process can serve several merchants; key order must match the parameter order.
            WelrarexSdk sdk = WelrarexSdk.getInstance(APPID, APPSECRET, OPENEPUBK, APPDPRIK, OPENVPUBK, APPSPRIK);
            // The domain comes from configuration on each call; a missing welrarex_interfaceUrl key
            // throws inside GetValue before any request is sent.
            sdk.setDomainName(GetValue("welrarex_interfaceUrl"));

            //业务请求数据
            WelrarexRequest request = new WelrarexRequest(strBodyData);
            //返回结果
            var bodys = sdk.call(GetValue("welrarex_method"), request, GetValue("welrarex_version")).getBody();
            // A refusal carries only the code and message: the cashier page is then empty, and the
            // caller tells the two apart by the code.
            var respCode = bodys.get("respCode").ToString();
            var respMsg = bodys.get("respMsg").ToString();
            var cashierPayHtml = Convert.ToString(bodys.get("cashierPayHtml"));


            // Order of the tuple is code, message, cashier HTML; callers read Item1 to Item3 by
            // position.
            return Tuple.Create(respCode, respMsg, cashierPayHtml);
        }

        /// <summary>
        /// 回调
        /// </summary>
        /// <param name="callBackData"></param>
        public static string GetCallBackJson(string callBackData, string APPID, string APPSECRET, string OPENEPUBK, string APPDPRIK, string OPENVPUBK, string APPSPRIK)
        {
            // The callback is read with the same six credentials as the request, so they must
            // match those used when paying.
            WelrarexSdk sdk = WelrarexSdk.getInstance(APPID, APPSECRET, OPENEPUBK, APPDPRIK, OPENVPUBK, APPSPRIK);


            return sdk.getCallBackJson(callBackData);
        }

        /// <summary>
        /// 写入log日志
        /// </summary>
        /// <param name="msg">日志文本</param>
        /// <param name="type">日志类型</param>
        public static void LogResult(string msg = "", string type = "四川农信支付类")
        {
            // AppDomainAppPath already ends with a separator, and a second one is added below as
            // well; Windows accepts the doubled separator.
            string root_path = HttpRuntime.AppDomainAppPath + GetValue("welrarex_log_id") + "\\";
            // One file per local calendar day, for example 2024-03-05.txt, so a line's date and
            // its file always agree.
            string fileName = DateTime.Now.ToString("yyyy-MM-dd");

            //文件目录是否存在，如不存在则创建
            if (!Directory.Exists(root_path))
            {
                Directory.CreateDirectory(root_path);
            }
            // FileMode.Append creates the file when absent; concurrent requests writing the same
            // day's file take turns under the lock.
            lock (Sync)
            using (StreamWriter sw = new StreamWriter(new FileStream(root_path + "\\" + fileName + ".txt", FileMode.Append, FileAccess.Write)))
            {
                // Entries have the form time#type#message; a '#' inside the message makes
                // splitting on '#' ambiguous.
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }

        /// <summary>
        /// 记录os请求的日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public static void LogResultOS(string msg = "", string type = "四川农信支付类")
        {
            string root_path = HttpRuntime.AppDomainAppPath + GetValue("welrarex_log_id") + "\\";

            // The os_ prefix keeps these entries in a separate daily file beside the main log in
            // the same folder.
            string fileName = "os_" + DateTime.Now.ToString("yyyy-MM-dd");

            //文件目录是否存在，如不存在则创建
            if (!Directory.Exists(root_path))
            {
                Directory.CreateDirectory(root_path);
            }
            lock (Sync)
            using (StreamWriter sw = new StreamWriter(new FileStream(root_path + "\\" + fileName + ".txt", FileMode.Append, FileAccess.Write)))
            {
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }

        /// <summary>
        /// 配置文件
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetValue(string key)
        {
            // A missing key makes the indexer return null and Trim throw; values are trimmed,
            // so stray spaces in the config file do no harm.
            return System.Configuration.ConfigurationManager.AppSettings[key].Trim();
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="strBodyData">post字符串</param>
        /// <param name="APPID">appid</param>
        /// <param name="APPSECRET">secret</param>
        /// <param name="OPENEPUBK">开放平台公钥编号</param>
        /// <param name="APPDPRIK">商户私钥编码</param>
        /// <param name="OPENVPUBK">开放平台公钥编号</param>
        /// <param name="APPSPRIK">开放平台私钥编码</param>
        /// <returns>返回结果字符串</returns>
        public static string GetPostOrderQuery(string strBodyData, string APPID, string APPSECRET, string OPENEPUBK, string APPDPRIK, string OPENVPUBK, string APPSPRIK)
        {
            WelrarexSdk sdk = WelrarexSdk.getInstance(APPID, APPSECRET, OPENEPUBK, APPDPRIK, OPENVPUBK, APPSPRIK);
            sdk.setDomainName(GetValue("welrarex_interfaceUrl"));

            //业务请求数据
            WelrarexRequest request = new WelrarexRequest(strBodyData);
            //返回结果
            var result = sdk.call(GetValue("welrarex_method_orderQuery"), request, GetValue("welrarex_version"));
            // The full reply is returned as raw text and not mapped onto RetOrderQuery here;
            // parsing is left to the caller.
            var respbody = result.ToString();
            LogResult("查询订单返回数据:" + result.ToString(), "四川农信支付类");
            return respbody;
        }
    }
}
