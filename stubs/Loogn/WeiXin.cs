// Stand-in for the Loogn WeChat SDK's entry point: where access tokens come from and how they are cached
// through the program's callbacks, and the template-message calls. The WeChat API address, fixed in the real
// SDK, comes from the WeChatApiUrl setting here.
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Loogn.WeiXinSDK
{
    public static class WeiXin
    {
        private static string tokenUrl;
        private static Action<AccessTokenCredential> saveToken;
        private static Func<string, string> readToken;
        private static string globalAppId, globalAppSecret;

        /// <summary>Takes access tokens from the program's token service at this address.</summary>
        public static void GetWxToken(string url)
        {
            tokenUrl = url;
        }

        /// <summary>The WeChat web sign-in address: WeChat asks the user, then sends the browser back to
        /// redirectEncoded (already URL-encoded) with code and state.</summary>
        public static string BuildWebCodeUrl(string appId, string redirectEncoded, string scope, string state)
        {
            return "https://open.weixin.qq.com/connect/oauth2/authorize?appid=" + appId + "&redirect_uri=" + redirectEncoded
                + "&response_type=code&scope=" + scope + "&state=" + Uri.EscapeDataString(state ?? "") + "#wechat_redirect";
        }

        public static void ConfigAccessTokenCache(Action<AccessTokenCredential> save, Func<string, string> read)
        {
            saveToken = save;
            readToken = read;
        }

        /// <summary>The access token of an app: from the cache when it holds one, else from the WeChat API.</summary>
        public static string GetAccessTokenUi(string appId, string appSecret)
        {
            string token = readToken?.Invoke(appId);
            if (!string.IsNullOrEmpty(token))
                return token;
            JObject json = Call("/cgi-bin/token?grant_type=client_credential&appid=" + Uri.EscapeDataString(appId ?? "") + "&secret=" + Uri.EscapeDataString(appSecret ?? ""), null);
            if (json["access_token"] == null)
                throw new Exception((string)json["errmsg"]);
            var credential = new AccessTokenCredential { appid = appId, access_token = (string)json["access_token"], expires_in = (int)json["expires_in"] };
            saveToken?.Invoke(credential);
            return credential.access_token;
        }

        /// <summary>The app whose token the template-message calls use.</summary>
        public static void ConfigGlobalCredential(string appId, string appSecret)
        {
            globalAppId = appId;
            globalAppSecret = appSecret;
        }

        /// <summary>Adds a template by its short id; the answer's JSON text holds errcode and template_id.</summary>
        public static string GetMsgTemplateID(JObject template)
        {
            return Call("/cgi-bin/template/api_add_template?access_token=" + GlobalToken(), template).ToString();
        }

        public static string SendMsgTemplate(JObject message)
        {
            return Call("/cgi-bin/message/template/send?access_token=" + GlobalToken(), message).ToString();
        }

        /// <summary>The global app's token: from the token service given to GetWxToken, else its own.</summary>
        private static string GlobalToken()
        {
            if (string.IsNullOrEmpty(tokenUrl))
                return GetAccessTokenUi(globalAppId, globalAppSecret);
            // The service answers string(n) "{ "status":0,"access_token":"...",...}"
            string text = Client().DownloadString(tokenUrl);
            JObject json = JObject.Parse(text.Substring(text.IndexOf('{'), text.LastIndexOf('}') - text.IndexOf('{') + 1));
            if ((int)json["status"] != 0)
                throw new Exception((string)json["err_msg"]);
            return (string)json["access_token"];
        }

        /// <summary>GET (body null) or POST a call to the WeChat API.</summary>
        private static JObject Call(string path, JObject body)
        {
            string url = ConfigurationManager.AppSettings["WeChatApiUrl"] + path;
            return JObject.Parse(body == null ? Client().DownloadString(url) : Client().UploadString(url, body.ToString()));
        }

        private static WebClient Client()
        {
            return new WebClient { Encoding = Encoding.UTF8 };
        }
    }
}
