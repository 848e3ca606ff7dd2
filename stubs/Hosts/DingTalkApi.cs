// Stand-in for the DingTalk API's token call as the DingTalk SDK stand-in makes it (DingTalkApiUrl = this host
// + /dingtalk).
using System;

namespace Hosts
{
    public static class DingTalkApi
    {
        [Route("/dingtalk/gettoken")]
        public static Reply GetToken(Call call)
        {
            if (string.IsNullOrEmpty(call.Query["appkey"]) || string.IsNullOrEmpty(call.Query["appsecret"]))
                return Reply.Json(new { errcode = 40089, errmsg = "invalid appkey or appsecret" });
            return Reply.Json(new { errcode = 0, errmsg = "ok", access_token = Guid.NewGuid().ToString("N"), expires_in = 7200 });
        }
    }
}
