// Stand-in for the Loogn WeChat SDK's entry point: where access tokens come from and how they are cached
// through the program's callbacks.
using System;

namespace Loogn.WeiXinSDK
{
    public static class WeiXin
    {
        private static string tokenUrl;
        private static Action<AccessTokenCredential> saveToken;
        private static Func<string, string> readToken;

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
    }
}
