// Stand-in for the WeChat SDK's token record, handed to the program's token cache.
namespace Loogn.WeiXinSDK
{
    public class AccessTokenCredential
    {
        public string appid { get; set; }
        public string access_token { get; set; }
        public int expires_in { get; set; }
    }
}
