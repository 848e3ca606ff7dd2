// Stand-in for the Loogn WeChat SDK's web sign-in credential: what WeChat's oauth2 access_token answer
// carries, as Phone/Default reads it, and the time it was taken.
using System;

namespace Loogn.WeiXinSDK
{
    public class WebCredential
    {
        public string openid { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public DateTime add_time { get; set; }
        public ReturnCode error { get; set; }
    }
}
