using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The payment launch pages: each shows the amount and a pay control carrying the gateway's answer.</summary>
    public class PayPagesTests
    {
        /// <summary>
        /// The constructor signs this openid in, and Open puts it in every query, so the pages see
        /// the owner of the session.
        /// </summary>
        private readonly string openid = "o" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// 17 characters: 'F' followed by the first 16 hex digits of a new Guid.
        /// </summary>
        private readonly string order = "F" + Guid.NewGuid().ToString("N").Substring(0, 16);
        /// <summary>
        /// Keeps cookies and does not follow redirects, so the session set by SignIn goes with
        /// every Open.
        /// </summary>
        private readonly HttpClient browser = Site.Browser();

        public PayPagesTests()
        {
            // Must run before any Open. Pages compare the query's openid with the session user and
            // redirect on a mismatch, which Open would fail on.
            Site.SignIn(browser, openid);
        }

        private string Open(string page, string query)
        {
            // query must start with '&' or be empty, since it is appended after feiid.
            HttpResponseMessage response = browser.GetAsync(page + "?openid=" + openid + "&feiid=" + order + query).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The address the page's pay button goes to.</summary>
        private static string PayUrl(string page)
        {
            return Regex.Match(page, "var payUrl = '([^']*)'").Groups[1].Value.Replace("\\u0026", "&");
        }

        private static string Get(string url)
        {
            // A new browser, so no cookie of the signed-in session goes with the request.
            return Site.Browser().GetStringAsync(url).Result;
        }

        [Fact]
        public void CcbCardPayPlacesTheOrderAndGoesToTheCashier()
        {
            // With no dataStr, the expected cashier address still carries this test's order id, so
            // it must come from this order.
            string page = Open("/DORRIVIO/Ccb/cardPay.aspx", "&total_fee=12.5");
            Assert.Contains("支付金额:12.5<", page);
            Assert.Equal("http://127.0.0.1:8081/cashier?order=" + order, PayUrl(page));
        }

        [Fact]
        public void CcbPayGoesToTheCashierAddressItWasGiven()
        {
            string cashier = "http://127.0.0.1:8081/cashier?order=" + order;
            // dataStr is the cashier address as UTF-8 bytes, Base64-encoded and then URL-encoded
            // for the query. The page must decode it back to the same address.
            string page = Open("/DORRIVIO/Ccb/pay.aspx", "&total_fee=0.01&dataStr=" + WebUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(cashier))));
            Assert.Contains("支付金额:0.01<", page);
            Assert.Equal(cashier, PayUrl(page));
            // another bank's cashier is not CCB's
            Assert.Contains("下单失败", Open("/DORRIVIO/Ccb/pay.aspx", "&total_fee=0.01&dataStr=" + WebUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(Site.Setting("xzrcu_interfaceUrl"))))));
        }

        [Fact]
        public void IcbcPayWritesTheGatewaysSignedAnswer()
        {
            // The gateway's answer counts in cents: total_fee 2.5 must appear as total_amt "250".
            string page = Open("/DORRIVIO/ICBC/pay.aspx", "&total_fee=2.5");
            Assert.Contains("\"return_code\":0", page);
            Assert.Contains("\"order_id\":\"" + order + "\",\"total_amt\":\"250\"", page);
        }

        [Theory]
        [InlineData("/DORRIVIO/ICBC/sc_pay.aspx")]
        [InlineData("/DORRIVIO/GalleVio/pay.aspx")]
        [InlineData("/DORRIVIO/GalleNix/pay.aspx")]
        [InlineData("/DORRIVIO/SBPay/pay.aspx")]
        [InlineData("/DORRIVIO/Bank/cd_bank_addmoney_pay.aspx")]
        public void WeChatPagesHandTheirParametersToTheJsBridge(string path)
        {
            // A JSON object of WeChat pay parameters whose package names this order, so a match
            // can only come from this request.
            string param = "{\"appId\":\"wx1\",\"package\":\"prepay_id=" + order + "\",\"paySign\":\"s\"}";
            string page = Open(path, "&total_fee=12.34&dataStr=" + WebUtility.UrlEncode(param));
            Assert.Contains("支付金额:12.34<", page);
            // The page must embed the object verbatim as the second argument of
            // getBrandWCPayRequest.
            Assert.Contains("WeixinJSBridge.invoke('getBrandWCPayRequest', " + param + ",", page);
            // Opened again without dataStr, with the same session and order, the page must not
            // carry the earlier parameters over.
            Assert.DoesNotContain(param, Open(path, ""));
        }

        [Fact]
        public void WelraRexPlacesTheOrderAndGoesToTheCashier()
        {
            // The body goes in as dataStr. Its orderNumber is this order, so the host at 8081
            // records the order under the same id.
            string body = "{\"orderNumber\":\"" + order + "\",\"orderAmt\":\"800\",\"subject\":\"学杂费\",\"orderSendTime\":\"2024-09-01T08:00:00\"}";
            string page = Open("/DORRIVIO/WelraRex/welrarex_pay.aspx", "&total_fee=8&dataStr=" + WebUtility.UrlEncode(body));
            Assert.Contains("支付金额:8<", page);
            Assert.Equal("http://127.0.0.1:8081/cashier?order=" + order, PayUrl(page));
            // the gateway refuses an order already paid: its code and message are shown
            new HttpClient().PostAsync("http://127.0.0.1:8081/test/paid?order=" + order, null).Result.EnsureSuccessStatusCode();
            // The same body must now give the failure text with the gateway's code and message
            // joined, ending at '<'.
            Assert.Contains("下单失败:ORDERPAID订单已支付<", Open("/DORRIVIO/WelraRex/welrarex_pay.aspx", "&total_fee=8&dataStr=" + WebUtility.UrlEncode(body)));
        }

        [Fact]
        public void PelmeNiaConfirmsThePaymentAndGoesToItsPage()
        {
            // dataStr here is a bare token, 'T' plus the order id, and the cashier address must
            // carry that token unchanged.
            string page = Open("/DORRIVIO/PelmeNia/pay.aspx", "&total_fee=5&dataStr=T" + order);
            Assert.Contains("支付金额:5<", page);
            Assert.Equal("http://127.0.0.1:8081/cashier?order=T" + order, PayUrl(page));
            // Without dataStr the page must not produce a pay address.
            Assert.Equal("", PayUrl(Open("/DORRIVIO/PelmeNia/pay.aspx", "")));
        }

        [Theory]
        [InlineData("/DORRIVIO/PelmeNia/pay.aspx")]
        [InlineData("/DORRIVIO/SBPay/pay.aspx")]
        [InlineData("/DORRIVIO/GalleVio/pay.aspx")]
        public void UsersOpeningAPageAtTheSameMomentAllGetIt(string path)
        {
            // Each request logs as it goes (the bank's *Core); two at once must not fail on the day's log file.
            ServicePointManager.FindServicePoint(new Uri(Site.Url)).ConnectionLimit = 20;
            // Twenty browsers, each signed in as its own openid (openid plus index, 0 to 19), so
            // every request passes the owner check.
            var users = new HttpClient[20];
            for (int i = 0; i < users.Length; i++)
                Site.SignIn(users[i] = Site.Browser(), openid + i);
            // Every GetAsync starts before any result is awaited, so the requests overlap on the
            // server.
            var answers = new System.Threading.Tasks.Task<HttpResponseMessage>[users.Length];
            for (int i = 0; i < users.Length; i++)
                answers[i] = users[i].GetAsync(path + "?openid=" + openid + i + "&feiid=" + order + "&total_fee=5");
            // Any non-200 answer, such as a failure while writing the shared log, fails the test.
            foreach (var answer in answers)
                Assert.Equal(HttpStatusCode.OK, answer.Result.StatusCode);
        }

        [Fact]
        public void XuzhouCashierAddressIsSignedForTheOrder()
        {
            // The root-level cashier page. total_fee 3 must come out as TransAmount 3.00, with two
            // decimals.
            string url = PayUrl(Open("/CashierPaymentPage.aspx", "&total_fee=3"));
            Assert.StartsWith(Site.Setting("xzrcu_interfaceUrl") + "?", url);
            // The '&' on both sides keeps a longer value that merely starts with the order id from
            // passing.
            Assert.Contains("&MerchantSeqNo=" + order + "&", url);
            Assert.Contains("&TransAmount=3.00&", url);
            // The host at that address must answer with this order as unpaid.
            Assert.Equal("订单 " + order + " unpaid", Get(url));
            // an address with a query of its own stays one value
            string back = Site.Url + "/Phone/Default.aspx?openid=" + openid + "&term=2024-1";
            // GetWxParamFilter builds a query string from the dictionary. Parsing it back must
            // give ReturnUrl whole, its own '?' and '&' encoded rather than split into extra keys.
            Assert.Equal(back, System.Web.HttpUtility.ParseQueryString(GarleLor.PELTABEXUtil.GetWxParamFilter(new System.Collections.Generic.Dictionary<string, string> { { "ReturnUrl", back }, { "TransAmount", "3.00" } }))["ReturnUrl"]);
        }

        [Fact]
        public void AlipayFormIsSignedForTheGateway()
        {
            // the amount is the order's, whatever the address says
            Site.Exec("insert into SCHOOL_SKFREE (MARKETBH, FDEBITTOTAL) values (@p0, 12.5)", order);
            // total_fee 0.01 differs from the 12.5 inserted above, so 12.50 in the form shows the
            // amount comes from the SCHOOL_SKFREE row.
            string form = Open("/DORRIVIO/common/default.aspx", "&total_fee=0.01");
            Assert.Equal(Site.Setting("zfb_gateway"), Regex.Match(form, "action='([^']*)'").Groups[1].Value);
            var fields = new StringBuilder();
            // Rebuilds a query from the form fields in page order: each value is HTML-decoded,
            // then URL-encoded. The leading '&' bounds every field, the first one included, for
            // the Contains checks.
            foreach (Match field in Regex.Matches(form, "name='([^']*)' value='([^']*)'"))
                fields.Append("&" + field.Groups[1].Value + "=" + WebUtility.UrlEncode(WebUtility.HtmlDecode(field.Groups[2].Value)));
            Assert.Contains("&out_trade_no=" + order + "&", fields.ToString());
            Assert.Contains("&total_fee=12.50&", fields.ToString());
            // Substring(1) drops the leading '&'. Sent back as a GET query, the fields must make
            // the gateway report the order unpaid.
            Assert.Equal("订单 " + order + " unpaid", Get(Site.Setting("zfb_gateway") + "?" + fields.ToString().Substring(1)));
        }

        [Fact]
        public void PagesRefuseAnotherUserAndAMissingAmount()
        {
            // A well-formed dataStr, so the only faults left are the foreign openid and, further
            // down, the missing total_fee.
            string data = "&dataStr=" + WebUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes("http://127.0.0.1:8081/cashier")));
            foreach (string path in new[] { "/DORRIVIO/Ccb/cardPay.aspx", "/DORRIVIO/Ccb/pay.aspx", "/DORRIVIO/ICBC/sc_pay.aspx",
                "/DORRIVIO/GalleVio/pay.aspx", "/DORRIVIO/SBPay/pay.aspx", "/DORRIVIO/Bank/cd_bank_addmoney_pay.aspx",
                "/DORRIVIO/WelraRex/welrarex_pay.aspx", "/DORRIVIO/PelmeNia/pay.aspx", "/CashierPaymentPage.aspx" })
            {
                // The session belongs to this test's openid, so asking with o-other must redirect.
                HttpResponseMessage other = browser.GetAsync(path + "?openid=o-other&feiid=" + order + "&total_fee=1" + data).Result;
                // path is the assertion message, naming the page that failed.
                Assert.True(HttpStatusCode.Found == other.StatusCode, path);
                // Compared exactly as written: relative and lowercase.
                Assert.Equal("/phone/default.aspx", other.Headers.Location.OriginalString);

                // Own openid but no total_fee: the page answers 200 with its parameter-error text.
                Assert.Contains("页面传参出错", Open(path, data));
            }
            // GalleNix is checked here only for the missing amount.
            Assert.Contains("页面传参出错", Open("/DORRIVIO/GalleNix/pay.aspx", data));
        }
    }
}
