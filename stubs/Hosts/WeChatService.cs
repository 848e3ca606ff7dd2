// Stand-in for the WeChat API (WeChatApiUrl = this host + /wechat) as the Loogn SDK and WeChatJsSdk stand-ins
// call it: access tokens for an app's id and secret, a JS-SDK ticket for a token it issued, adding a template by
// its short id, sending a template message. GET /test/weixin/sent lists the messages sent.
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public static class WeChatService
    {
        private static readonly ConcurrentDictionary<string, string> Tokens = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, bool> Templates = new ConcurrentDictionary<string, bool>();
        private static readonly ConcurrentQueue<JObject> Sent = new ConcurrentQueue<JObject>();

        [Route("/wechat/cgi-bin/token")]
        public static Reply Token(Call call)
        {
            string appId = call.Query["appid"];
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(call.Query["secret"]) || call.Query["grant_type"] != "client_credential")
                return Reply.Json(new { errcode = 40013, errmsg = "invalid appid" });
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = appId;
            // Tokens in this stub never expire and each stays valid after later ones are issued,
            // although the reply says expires_in 7200; WeChat expires a token after that many
            // seconds.
            return Reply.Json(new { access_token = token, expires_in = 7200 });
        }

        [Route("/wechat/cgi-bin/ticket/getticket")]
        public static Reply Ticket(Call call)
        {
            if (!Tokens.ContainsKey(call.Query["access_token"] ?? ""))
                return Reply.Json(new { errcode = 40001, errmsg = "invalid credential" });
            return Reply.Json(new { errcode = 0, errmsg = "ok", ticket = Guid.NewGuid().ToString("N"), expires_in = 7200 });
        }

        [Route("/wechat/cgi-bin/template/api_add_template")]
        public static Reply AddTemplate(Call call)
        {
            if (!Tokens.TryGetValue(call.Query["access_token"] ?? "", out string appId))
                return Reply.Json(new { errcode = 40001, errmsg = "invalid credential" });
            string shortId = (string)JObject.Parse(call.Body)["template_id_short"];
            if (string.IsNullOrEmpty(shortId))
                return Reply.Json(new { errcode = 40037, errmsg = "invalid template_id" });
            // The template id here is simply the token's app id and the short id joined by a dot,
            // whereas WeChat returns an id of its own making.
            string templateId = appId + "." + shortId;
            Templates[templateId] = true;
            return Reply.Json(new { errcode = 0, errmsg = "ok", template_id = templateId });
        }

        [Route("/wechat/cgi-bin/message/template/send")]
        public static Reply Send(Call call)
        {
            if (!Tokens.ContainsKey(call.Query["access_token"] ?? ""))
                return Reply.Json(new { errcode = 40001, errmsg = "invalid credential" });
            JObject message = JObject.Parse(call.Body);
            if (!Templates.ContainsKey((string)message["template_id"] ?? ""))
                return Reply.Json(new { errcode = 40037, errmsg = "invalid template_id" });
            if (string.IsNullOrEmpty((string)message["touser"]))
                return Reply.Json(new { errcode = 40003, errmsg = "invalid openid" });
            Sent.Enqueue(message);
            // msgid here is only the count of messages sent so far, unlike WeChat, which assigns
            // its own message id.
            return Reply.Json(new { errcode = 0, errmsg = "ok", msgid = Sent.Count });
        }

        [Route("/test/weixin/sent")]
        public static Reply SentMessages(Call call)
        {
            return Reply.Json(new JArray(Sent.ToArray()).ToString());
        }
    }
}
