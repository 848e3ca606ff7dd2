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

        public static void ConfigAccessTokenCache(Action<AccessTokenCredential> save, Func<string, string> read)
        {
            saveToken = save;
            readToken = read;
        }
    }
}
