// Stand-in for the WeChat API (WeChatApiUrl = .../wechat): an access token for an app's id and secret, and a
// JS-SDK ticket for a token it issued.
using System;
using System.Collections.Concurrent;

namespace Hosts
{
    public static class WeChatService
    {
        private static readonly ConcurrentDictionary<string, string> Tokens = new ConcurrentDictionary<string, string>();

        [Route("/wechat/cgi-bin/token")]
        public static Reply Token(Call call)
        {
            string appId = call.Query["appid"];
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(call.Query["secret"]))
                return Reply.Json(new { errcode = 40013, errmsg = "invalid appid" });
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = appId;
            return Reply.Json(new { access_token = token, expires_in = 7200 });
        }

        [Route("/wechat/cgi-bin/ticket/getticket")]
        public static Reply Ticket(Call call)
        {
            if (!Tokens.ContainsKey(call.Query["access_token"] ?? ""))
                return Reply.Json(new { errcode = 40001, errmsg = "invalid credential" });
            return Reply.Json(new { errcode = 0, errmsg = "ok", ticket = Guid.NewGuid().ToString("N"), expires_in = 7200 });
        }
    }
}
