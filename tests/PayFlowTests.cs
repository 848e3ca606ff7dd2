/*
 * Walks the student payment pages end to end with an HttpClient signed in as a freshly bound
 * student. Each test fetches a page and posts its form through Submit, as a user would. It then
 * reads the 302 to a bank's launch page and checks the order rows left behind. The constructor
 * gives each instance its own student id and openid, and xUnit builds a new instance for each
 * test, so tests don't share a student. LastOrder reads the newest order as one pipe-joined
 * string; several tests also post a bank notice or follow on to a bill page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Org.BouncyCastle.Security;
using Xunit;

namespace Tests
{
    /// <summary>Paying from the student pages: PayFeeList, TermList and AddMoney post to the order page
    /// (StudentPay/PayOrder), which places the order and sends the user on to the chosen bank's launch page.</summary>
    public class PayFlowTests
    {
        /// <summary>
        /// P plus twelve hex digits, used as the student's FTABLENAME, user_id and order ITEMBH, so
        /// every query here is scoped to this instance's student.
        /// </summary>
        private readonly string id = "P" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly string openid;
        private readonly HttpClient browser = Site.Browser();

        /// <summary>A student past PayFeeList's gates (signed, with a plan), bound to a new openid that the browser
        /// is signed in as.</summary>
        public PayFlowTests()
        {
            openid = "o" + id;
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FCARDNO, FSEX, FCITY, ORGNUM, FDELETE) values (@p0, '赵六', @p0, '男', '三班', '住宿', '0')", id);
            Site.Exec("insert into w_user (user_type, user_id, open_id, user_ids) values (1, @p0, @p1, @p0)", id, openid);
            Site.Exec("insert into w_esignature (StuID, EsType, PicUrl, CreateTime) values (@p0, 1, 'es.jpg', localtimestamp)", id);
            Site.SignIn(browser, openid);
        }

        /// <summary>A line the student owes; gives its id.</summary>
        private int Owes(string term, string item, decimal money)
        {
            // FTYPE comes from the FeeNameSet setting. The returned ID is the value the fid check
            // boxes and the fmoney field names carry.
            return Convert.ToInt32(Site.Scalar("insert into SCHOOL_FEEDUE (FTABLENAME, MARKETID, ITEMMC, FTYPE, FMONEY) values (@p0, @p1, @p2, @p3, @p4) returning ID",
                id, term, item, Site.Setting("FeeNameSet"), money));
        }

        private string Page(string url)
        {
            HttpResponseMessage response = browser.GetAsync(url).Result;
            // Asserts 200 before reading, so a redirect or error page fails here rather than in a
            // later pattern match.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the page's form as a user would: its fields as they stand, radios and check boxes only as
        /// chosen ("name=value"), a chosen field replacing the one of that name.</summary>
        private HttpResponseMessage Submit(string url, string page, params string[] chosen)
        {
            // Reads the first form with exactly this markup: group 1 is the action and group 2 the
            // body, which Singleline lets span several lines.
            Match form = Regex.Match(page, "<form method=\"post\" action=\"([^\"]*)\">(.*?)</form>", RegexOptions.Singleline);
            // Each choice is split at its first '=', so "fmoney42=500" gives the key fmoney42 and
            // the value 500, and a value may itself contain '='.
            var choice = chosen.Select(c => c.Split(new[] { '=' }, 2)).Select(c => new KeyValuePair<string, string>(c[0], c[1])).ToList();
            // Inputs must list type, name and value in that order. Radios and check boxes are
            // dropped so that only chosen ones are sent, and a field named by a choice is dropped
            // so the choice replaces it.
            var fields = Regex.Matches(form.Groups[2].Value, "<input (?:type=\"(\\w+)\" )?name=\"([^\"]+)\"(?: value=\"([^\"]*)\")? />").Cast<Match>()
                .Where(m => m.Groups[1].Value != "radio" && m.Groups[1].Value != "checkbox" && choice.All(c => c.Key != m.Groups[2].Value))
                .Select(m => new KeyValuePair<string, string>(m.Groups[2].Value, WebUtility.HtmlDecode(m.Groups[3].Value)));
            // The action is resolved against the page's URL, so a relative action lands beside the
            // page; HtmlDecode turns &amp; back into &.
            var action = new Uri(new Uri(Site.Url + url), WebUtility.HtmlDecode(form.Groups[1].Value));
            return browser.PostAsync(action, new FormUrlEncodedContent(fields.Concat(choice))).Result;
        }

        private static string Location(HttpResponseMessage response)
        {
            // Redirects must come back unfollowed as 302; the Location is returned exactly as the
            // site wrote it, usually relative.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers.Location.OriginalString;
        }

        /// <summary>The student's last order: number, term, amount, state and its lines.</summary>
        private string LastOrder()
        {
            // Newest order by ID whose ITEMBH is this student, with its lines joined in ID order
            // as ITEMMC:FMONEY. With no order the result is null, which the Assert.Null checks
            // rely on.
            return (string)Site.Scalar(@"select s.MARKETBH || '|' || s.MARKETID || '|' || s.FDEBITTOTAL || '|' || coalesce(s.FCHECKERID, '-') || '|'
                || (select string_agg(e.ITEMMC || ':' || e.FMONEY, ',' order by e.ID) from SCHOOL_SKFREEENTRY e where e.PARID = s.ID)
                from SCHOOL_SKFREE s where s.ITEMBH = @p0 order by s.ID desc limit 1", id);
        }

        /// <summary>A CCB notice, signed with the bank's stand-in key over the fields sorted and joined as k=v&amp;k=v.</summary>
        private static string CcbNotice(string order, string amount, string serial)
        {
            // The ordinal SortedDictionary orders the signed text. Sign_Inf is added to the same
            // dictionary afterwards, so it sorts in and is serialized with the rest.
            var notice = new SortedDictionary<string, string>(StringComparer.Ordinal) { { "Main_Ordr_No", order }, { "Ordr_Amt", amount }, { "Ordr_Stcd", "2" }, { "Py_Trn_No", serial }, { "Txnamt", amount } };
            var signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, PrivateKeyFactory.CreateKey(Convert.FromBase64String(File.ReadAllText(Path.Combine(Site.Root, "../stubs/keys/ccb.key")).Trim())));
            byte[] text = Encoding.UTF8.GetBytes(string.Join("&", notice.Select(f => f.Key + "=" + f.Value)));
            signer.BlockUpdate(text, 0, text.Length);
            notice["Sign_Inf"] = Convert.ToBase64String(signer.GenerateSignature());
            return JsonConvert.SerializeObject(notice);
        }

        [Fact]
        public void FeesPaidThroughCcbEndToEnd()
        {
            Owes("2024-1", "学费", 1500);
            Owes("2024-1", "住宿费", 800);
            Owes("2024-2", "学费", 1600);
            string url = "/Phone/StudentPay/PayFeeList.aspx?oi=" + openid + "&term=2024-1";
            string page = Page(url);
            Assert.Contains("2024-1 学费", page);
            Assert.Contains("2024-1 住宿费", page);
            Assert.DoesNotContain("2024-2", page);

            // The page's own fields carry both lines of the chosen term, so the order totals 1500
            // + 800 = 2300.00.
            string launch = Location(Submit(url, page, "bank=CcbBank"));
            // The order number is read from the redirect, between &feiid= and the next &.
            string order = Regex.Match(launch, "&feiid=([^&]+)&").Groups[1].Value;
            Assert.Equal("/DORRIVIO/Ccb/cardPay.aspx?openid=" + openid + "&feiid=" + order + "&total_fee=2300.00", launch);
            Assert.Equal(order + "|2024-1|2300.00|待支付|学费:1500.00,住宿费:800.00", LastOrder());

            // The launch page embeds the cashier address as the JavaScript payUrl, carrying the
            // order number.
            string cashier = Regex.Match(Page(launch), "var payUrl = '([^']*)'").Groups[1].Value;
            Assert.Equal("http://127.0.0.1:8081/cashier?order=" + order, cashier);

            // The notice posted to the card page must turn the order's FCHECKERID to null, shown
            // as '-' below.
            var notice = new StringContent(CcbNotice(order, "2300.00", "PY" + order), Encoding.UTF8, "application/json");
            Assert.Equal("{\"Svc_Rsp_St\":\"00\"}", Site.Browser().PostAsync("/DORRIVIO/Ccb/cardNotify.aspx", notice).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal(order + "|2024-1|2300.00|-|学费:1500.00,住宿费:800.00", LastOrder());
            // The bill is the order row holding the notice's serial and an FP invoice number.
            int bill = Convert.ToInt32(Site.Scalar("select ID from SCHOOL_SKFREE where MARKETBH = @p0 and REZF_LSH = @p1 and FPIAOHAO like 'FP%'", order, "PY" + order));

            // Ensures PRP_SYS_PARA has a row, without adding a second one.
            Site.Exec("insert into PRP_SYS_PARA (SOFTUSEDW) select '测试学院' where not exists (select 1 from PRP_SYS_PARA)");
            // bsKey is the OrderQueryKey setting as Base64 of its UTF-8 bytes, escaped for a query
            // string.
            string bsKey = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(Site.Setting("OrderQueryKey"))));
            Assert.Contains("/images/bill/" + id + "-1.jpg", Page("/Phone/StudentPay/PayBillDownload.aspx?no=" + bill + "&bsKey=" + bsKey));
            // Once the order is paid, the term's page offers no fid field, so nothing is left to
            // pay.
            Assert.DoesNotContain("name=\"fid\"", Page(url));
        }

        [Fact]
        public void TermListShowsWhatEachTermOwesAndPaysAWholeTerm()
        {
            Owes("2024-1", "学费", 1500);
            Owes("2024-1", "住宿费", 800);
            Owes("2024-2", "学费", 1600);
            // 500 of 2024-1's 学费 paid; an order still waiting pays nothing, nor does a 学费 of another type
            string fee = Site.Setting("FeeNameSet");
            // Three orders in the first term: only the paid 500 of the fee type counts. The
            // waiting 800 and the 200 of another type don't, so the term owes 1500 − 500 + 800 =
            // 1800.00.
            foreach (var paid in new[] { Tuple.Create("学费", 500, (string)null, fee), Tuple.Create("住宿费", 800, "待支付", fee), Tuple.Create("学费", 200, (string)null, "代收费") })
            {
                object order = Site.Scalar("insert into SCHOOL_SKFREE (MARKETBH, MARKETID, ITEMBH, FDEBITTOTAL, FCHECKERID) values (@p0, '2024-1', @p1, @p2, @p3) returning ID",
                    "M" + Guid.NewGuid().ToString("N").Substring(0, 12), id, paid.Item2, (object)paid.Item3 ?? DBNull.Value);
                Site.Exec("insert into SCHOOL_SKFREEENTRY (PARID, ITEMMC, FTYPE, FMONEY) values (@p0, @p1, @p2, @p3)", order, paid.Item1, paid.Item4, paid.Item2);
            }
            // Without a term, PayFeeList redirects to the TermList page.
            Assert.Equal(Site.Setting("TermListUrl") + "?oi=" + openid, Location(browser.GetAsync("/Phone/StudentPay/PayFeeList.aspx?oi=" + openid).Result));
            string url = Site.Setting("TermListUrl") + "?oi=" + openid;
            string page = Page(url);
            // Each term's radio value is repeated in its label (\1) with the amount owed, and the
            // label links to PayFeeList for that term.
            var terms = Regex.Matches(page, "value=\"([^\"]*)\" /> \\1 待缴 ([0-9.]+)</label><a href=\"PayFeeList.aspx\\?oi=" + openid + "&amp;term=\\1\">").Cast<Match>();
            Assert.Equal(new[] { "2024-1:1800.00", "2024-2:1600.00" }, terms.Select(m => m.Groups[1].Value + ":" + m.Groups[2].Value));

            // Choosing the second term pays all of its 1600.00 through XZRcuBank's cashier page.
            string launch = Location(Submit(url, page, "term=2024-2", "bank=XZRcuBank"));
            string order2 = Regex.Match(launch, "&feiid=([^&]+)&").Groups[1].Value;
            Assert.Equal("/CashierPaymentPage.aspx?openid=" + openid + "&feiid=" + order2 + "&total_fee=1600.00", launch);
            Assert.Equal(order2 + "|2024-2|1600.00|待支付|学费:1600.00", LastOrder());
        }

        [Fact]
        public void MealCardTopUpGoesToIcbcAsATopUp()
        {
            string url = "/Phone/Recharge/AddMoney.aspx?oi=" + openid;
            // money=50 is sent as a choice; the launch URL carries pt=1 and fITEMTYPE=3 besides
            // the usual fields.
            string launch = Location(Submit(url, Page(url), "money=50", "bank=ICBC"));
            string order = Regex.Match(launch, "&feiid=([^&]+)&").Groups[1].Value;
            Assert.Equal("/DORRIVIO/ICBC/pay.aspx?openid=" + openid + "&feiid=" + order + "&total_fee=50.00&pt=1&fITEMTYPE=3", launch);
            // The top-up row stores the student id as ITEMBH, the amount as 50.00 and the waiting
            // marker.
            Assert.Equal(id + "|50.00|待支付", Site.Scalar("select ITEMBH || '|' || FMONEY || '|' || FCHECKERID from SCHOOL_MEALCARD where MARKETBH = @p0", order));
            // The launch page's request carries total_amt in hundredths, so 50.00 becomes 5000.
            Assert.Contains("\"order_id\":\"" + order + "\",\"total_amt\":\"5000\"", Page(launch));
        }

        [Fact]
        public void BanksWithAnOrderCallOfTheirOwnGetItsDataTheOthersGoOnWithout()
        {
            Owes("2024-1", "学费", 12.5m);
            string url = "/Phone/StudentPay/PayFeeList.aspx?oi=" + openid + "&term=2024-1";
            string page = Page(url);
            // The same page is posted once for each bank, and each post places its own order.
            foreach (string bank in new[] { "PelmeNia", "SBPay", "WelraRexBank", "GalleVio" })
            {
                string launch = Location(Submit(url, page, "bank=" + bank));
                string order = Regex.Match(launch, "&feiid=([^&]+)&").Groups[1].Value;
                // dataStr carries, URL-encoded, the data returned by the bank's own order call; it
                // is empty when that call failed.
                string data = WebUtility.UrlDecode(Regex.Match(launch, "&dataStr=([^&]*)").Groups[1].Value);
                string pay = Page(launch);
                string payUrl = Regex.Match(pay, "var payUrl = '([^']*)'").Groups[1].Value;
                if (bank == "PelmeNia")
                    Assert.Equal("http://127.0.0.1:8081/cashier?order=T" + order, payUrl);
                else if (bank == "SBPay")
                {
                    // SBPay's data is a JSON object whose package names SB plus the order number,
                    // and the launch page passes it unchanged to its bridge call.
                    Assert.Equal("prepay_id=SB" + order, (string)Newtonsoft.Json.Linq.JObject.Parse(data)["package"]);
                    Assert.Contains("WeixinJSBridge.invoke('getBrandWCPayRequest', " + data + ",", pay);
                }
                else if (bank == "WelraRexBank")
                {
                    Assert.Contains("\"orderNumber\":\"" + order + "\"", data);
                    // orderAmt is in hundredths: 12.5 gives 1250.
                    Assert.Contains("\"orderAmt\":\"1250\"", data);
                    Assert.Equal("http://127.0.0.1:8081/cashier?order=" + order, payUrl);
                }
                else
                {
                    // This bank's order call fails, so dataStr is empty and the page shows the
                    // failure text; the amount check is skipped.
                    Assert.Equal("", data);
                    Assert.Contains("下单失败", pay);
                    continue;
                }
                // The launch page shows the amount as 12.5, without trailing zeros.
                Assert.Contains("支付金额:12.5<", pay);
            }
        }

        [Fact]
        public void OrderPageRefusesWhatCannotBePaidAndTakesTheChosenPartsOfAFee()
        {
            int fee = Owes("2024-1", "学费", 1500);
            // A line of another student, in the same term and of the same type, used to check that
            // a foreign fid is refused.
            int strangers = Convert.ToInt32(Site.Scalar("insert into SCHOOL_FEEDUE (FTABLENAME, MARKETID, ITEMMC, FTYPE, FMONEY) values ('X' || @p0, '2024-1', '学费', @p1, 1500) returning ID", id, Site.Setting("FeeNameSet")));
            // With FDELETE set to '1', the page is expected to list each line as a check box with
            // its own amount field.
            Site.Exec("update TALVEBEX_CUST_STU set FDELETE = '1' where FTABLENAME = @p0", id);
            string url = "/Phone/StudentPay/PayFeeList.aspx?oi=" + openid + "&term=2024-1";
            string page = Page(url);
            Assert.Contains("<input type=\"checkbox\" name=\"fid\" value=\"" + fee + "\" />", page);
            // Pulls the message out of a reply that is exactly an alert script sending the user
            // back to the term's page; any other reply shape gives an empty string.
            Func<HttpResponseMessage, string> alert = r => Regex.Match(r.Content.ReadAsStringAsync().Result, "^<script>alert\\('([^']*)'\\);window.location.href='PayFeeList.aspx\\?oi=" + openid + "&term=2024-1';</script>$").Groups[1].Value;
            // In turn: nothing chosen, an amount one hundredth above the line, another student's
            // line, no bank (answered with the MsgPay text), a bank not offered, and a bank that
            // can't take this payment. None of them may place an order.
            Assert.Equal("请选择缴费项目", alert(Submit(url, page, "bank=CcbBank")));
            Assert.Equal("缴费项目或金额有误", alert(Submit(url, page, "fid=" + fee, "fmoney" + fee + "=1500.01", "bank=CcbBank")));
            Assert.Equal("缴费项目或金额有误", alert(Submit(url, page, "fid=" + strangers, "fmoney" + strangers + "=1", "bank=CcbBank")));
            Assert.Equal(Site.Setting("MsgPay"), alert(Submit(url, page, "fid=" + fee)));
            Assert.Equal("该支付方式未开通", alert(Submit(url, page, "fid=" + fee, "bank=Alipay")));
            Assert.Equal("该支付方式不支持此项缴费", alert(Submit(url, page, "fid=" + fee, "bank=TongLian")));
            Assert.Null(LastOrder());

            // another user's oi: back to the sign-in, no order
            string other = "o" + Guid.NewGuid().ToString("N");
            // The other openid is bound to the same student id, yet posting under it redirects to
            // sign-in.
            Site.Exec("insert into w_user (user_type, user_id, open_id, user_ids) values (1, @p0, @p1, @p0)", id, other);
            var foreign = browser.PostAsync("/Phone/StudentPay/PayOrder.aspx?oi=" + other, new FormUrlEncodedContent(new Dictionary<string, string> { { "fid", fee.ToString() }, { "fmoney" + fee, "1500" }, { "bank", "CcbBank" } })).Result;
            Assert.Equal("/phone/default.aspx", Location(foreign));
            Assert.Null(LastOrder());

            // an empty top-up amount
            string addMoney = "/Phone/Recharge/AddMoney.aspx?oi=" + openid;
            Assert.Contains("alert('请输入充值金额')", Submit(addMoney, Page(addMoney), "bank=ICBC").Content.ReadAsStringAsync().Result);
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, Site.Scalar("select count(*) from SCHOOL_MEALCARD where ITEMBH = @p0", id));

            // a part of a line, as the student paying in parts chooses
            string launch = Location(Submit(url, page, "fid=" + fee, "fmoney" + fee + "=500", "bank=CcbBank"));
            // 500 of the 1500 line: the order totals 500.00, with one line of 500.00.
            Assert.EndsWith("&total_fee=500.00", launch);
            Assert.EndsWith("|2024-1|500.00|待支付|学费:500.00", LastOrder());
        }
    }
}
