using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ServicesTests
    {
        [Fact]
        public void TokenServiceHandsOutTheWeChatToken()
        {
            string body = Site.Browser().GetStringAsync("/GetPassToken.aspx").Result;

            // The body has the PHP var_dump shape: string(N), then a quoted JSON object whose
            // access_token is 32 lowercase hex digits.
            Match m = Regex.Match(body, "^string\\((\\d+)\\) \"\\{ \"status\":0,\"access_token\":\"([0-9a-f]{32})\"");
            Assert.True(m.Success, body);
            Assert.Equal(32, int.Parse(m.Groups[1].Value));
        }

        [Fact]
        public void CachedTokenIsServedOnlyWithMoreThanFiveMinutesLeft()
        {
            // Points DynamicUpdate at the test database before any DAL call.
            DynamicUpdate.DynamicUpdate.ConnStr = Site.ConnString;
            string fresh = "app" + Guid.NewGuid().ToString("N"), ending = "app" + Guid.NewGuid().ToString("N");
            var dal = new DAL();
            // Each appid is new, so these rows are the only ones for it. A token with 10 minutes
            // left must be served; one with 3 minutes left must not.
            dal.SaveWechatToken(fresh, "token-fresh", UtilHelper.FromDateTime(DateTime.Now.AddMinutes(10)));
            dal.SaveWechatToken(ending, "token-ending", UtilHelper.FromDateTime(DateTime.Now.AddMinutes(3)));

            Assert.Equal("token-fresh", dal.GetWechatToken(fresh).Tables["w_wechat_token"].Rows[0]["access_token"]);
            Assert.Equal(0, dal.GetWechatToken(ending).Tables["w_wechat_token"].Rows.Count);
        }

        [Fact]
        public void UtilHelperPostsReadTheReplyAndFreeTheConnection()
        {
            // a reply left open keeps its connection, and the third post to the host waits for one
            string url = Site.Setting("interfaceUrl") + "/WJJTYS/InvoiceBill", body = "{\"m_appKey\":\"k\",\"m_id\":7}";
            // Each of the three posts must still return the invoice number for m_id 7.
            for (int i = 0; i < 3; i++)
                Assert.Contains("FP00000007", UtilHelper.GetPost(url, body));
        }

        [Fact]
        public void TestPageSendsTheTemplateMessage()
        {
            var browser = Site.Browser();
            string page = browser.GetStringAsync("/Phone/Test.aspx").Result;
            // Collects every hidden input, view state included, so the postback is accepted as the
            // page's own.
            var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(h => h.Groups[1].Value, h => WebUtility.HtmlDecode(h.Groups[2].Value));
            // Adding the button's name and value makes the page run its send handler.
            form["Button1"] = "发送";

            var reply = browser.PostAsync("/Phone/Test.aspx", new FormUrlEncodedContent(form)).Result;

            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            // What the host at 8081 recorded as sent. A match needs APPID and MubanId joined by
            // '.', the touser and the keyword1 value.
            var sent = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8081/test/weixin/sent").Result);
            Assert.Contains(sent, message => (string)message["template_id"] == Site.Setting("APPID") + "." + Site.Setting("MubanId")
                && (string)message["touser"] == "OPENID_PLACEHOLDER" && (string)message["data"]["keyword1"]["value"] == "张三");
        }

        [Fact]
        public void LifeAccountSignInGoesToAlipayToAuthorize()
        {
            var reply = Site.Browser().GetAsync("/SysAuth/LifeCode/Index.aspx").Result;

            Assert.Equal(HttpStatusCode.Found, reply.StatusCode);
            Assert.Equal("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id=" + Site.Setting("a_appID")
                + "&scope=auth_user&redirect_uri=" + HttpUtility.UrlEncode("http://127.0.0.1/SysAuth/LifeCode/Index.aspx"),
                reply.Headers.Location.OriginalString);
        }

        [Fact]
        public void DingTalkPageShowsTheCorpId()
        {
            string page = Site.Browser().GetStringAsync("/SysAuth/Ding/JsApi.aspx").Result;

            Assert.Contains("<span id=\"corpId\">" + Site.Setting("d_corpId") + "</span>", page);
        }

        [Fact]
        public void SplitSetupSignsItsRequest()
        {
            // Today's log file, which the page writes its request to before failing.
            string log = Path.Combine(Site.Root, "Log", "gallevio", DateTime.Now.ToString("yyyy-MM-dd") + ".txt");

            // The request goes to the provider's fixed address, out of reach here: the page fails after logging it.
            Site.Browser().GetAsync("/Phone/GalleVioSet.aspx").Wait();

            // Takes the last matching line, so earlier runs on the same day don't count. The JSON
            // starts right after the three-character marker 请求：.
            string line = File.ReadAllLines(log).Last(l => l.Contains("商户分账配置报文请求："));
            var request = JObject.Parse(line.Substring(line.IndexOf("请求：") + 3));
            // data is a JSON string inside the request, and the signature is checked against that
            // string exactly as sent.
            var data = JObject.Parse((string)request["data"]);
            Assert.Equal(Site.Setting("gallevio_merId"), (string)data["gallevio_id"]);
            string merchantKey = File.ReadAllText(Path.Combine(Site.Root, "../stubs/keys/gallevio_merchant.pub")).Trim();
            Assert.True(NotifyTests.RsaVerify(merchantKey, (string)request["data"], (string)request["sign"]));
        }
    }
}
