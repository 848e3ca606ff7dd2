// Stand-in for the DingTalk SDK's entry point: the app credential and the access token, cached through the
// program's callbacks. The token address, fixed in the real SDK, comes from the DingTalkApiUrl setting here.
using System;
using System.Configuration;
using Newtonsoft.Json.Linq;

namespace DingTalk.Sdk
{
    public static class DingDing
    {
        private static string appId, appSecret;
        private static Action<AccessTokenCredential> saveToken;
        private static Func<string, string> readToken;

        public static void ConfigGlobalCredential(string id, string secret)
        {
            appId = id;
            appSecret = secret;
        }

        public static void ConfigAccessTokenCache(Action<AccessTokenCredential> save, Func<string, string> read)
        {
            saveToken = save;
            readToken = read;
        }

        public static string GetAccessToken()
        {
            string token = readToken?.Invoke(appId);
            if (!string.IsNullOrEmpty(token))
                return token;
            string url = ConfigurationManager.AppSettings["DingTalkApiUrl"] + "/gettoken?appkey=" + Uri.EscapeDataString(appId ?? "") + "&appsecret=" + Uri.EscapeDataString(appSecret ?? "");
            JObject json = JObject.Parse(HttpHelper.Get(url));
            if ((int)json["errcode"] != 0)
                throw new Exception((string)json["errmsg"]);
            var credential = new AccessTokenCredential { appid = appId, access_token = (string)json["access_token"], expires_in = (int)json["expires_in"] };
            saveToken?.Invoke(credential);
            return credential.access_token;
        }
    }
}
