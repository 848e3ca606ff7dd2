// Stand-in for WeChatJsSdk.SdkCore's JSSDK: the signed configuration a page hands to the WeChat JS-SDK
// (wx.config) for the page's own address. The access token and the jsapi ticket, which the real library
// takes from WeChat, come from the WeChat API at the WeChatApiUrl setting here.
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WeChatJsSdk.SdkCore
{
    public class JSSDK
    {
        private readonly string appId, appSecret;
        private readonly bool debug;

        public JSSDK(string appId, string appSecret, bool debug)
        {
            this.appId = appId;
            this.appSecret = appSecret;
            this.debug = debug;
        }

        public SignPackage GetSignPackage(JsApiEnum apis)
        {
            string api = ConfigurationManager.AppSettings["WeChatApiUrl"];
            string token = (string)Get(api + "/cgi-bin/token?grant_type=client_credential&appid=" + Uri.EscapeDataString(appId ?? "") + "&secret=" + Uri.EscapeDataString(appSecret ?? ""))["access_token"];
            string ticket = (string)Get(api + "/cgi-bin/ticket/getticket?type=jsapi&access_token=" + Uri.EscapeDataString(token))["ticket"];
            var package = new SignPackage
            {
                debug = debug,
                appId = appId,
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                nonceStr = Guid.NewGuid().ToString("N"),
                jsApiList = Enum.GetValues(typeof(JsApiEnum)).Cast<JsApiEnum>().Where(a => apis.HasFlag(a)).Select(a => a.ToString()).ToArray()
            };
            string url = HttpContext.Current.Request.Url.AbsoluteUri.Split('#')[0];
            string plain = "jsapi_ticket=" + ticket + "&noncestr=" + package.nonceStr + "&timestamp=" + package.timestamp + "&url=" + url;
            using (SHA1 sha1 = SHA1.Create())
            {
                package.signature = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(plain))).Replace("-", "").ToLower();
            }
            return package;
        }

        private static JObject Get(string url)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                JObject json = JObject.Parse(web.DownloadString(url));
                if ((int?)json["errcode"] > 0)
                    throw new Exception("WeChat " + json["errcode"] + ": " + json["errmsg"]);
                return json;
            }
        }
    }
}
