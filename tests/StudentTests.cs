/*
 * Covers the student pages one by one. Each test makes a student with NewStudent, whose fixed
 * name, sex, class, card, limit, ID card and school show up on several pages. It signs a browser
 * in as the student's openid and asserts on the page HTML or on the Location of a 302. Header
 * builds the card, name, sex and class line that pages are expected to show. Banks cuts out the
 * bank list, which three of the payment pages are expected to fill with 11 entries.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using PubUnit;
using Xunit;

namespace Tests
{
    /// <summary>The student pages: home menu, My pages, PayFeeList and TermList, the payment queries, receipts and
    /// e-invoices, the payment QR code and the meal-card top-up.</summary>
    public class StudentTests
    {
        public StudentTests()
        {
            // Set for each test instance, because xUnit creates a new instance of the class for
            // every test.
            DynamicUpdate.DynamicUpdate.ConnStr = Site.ConnString;
        }

        /// <summary>A registration number of digits, as schools give them (its Base64 has no '+').</summary>
        private static string NewNo()
        {
            // The low 8 bytes of a Guid read as an unsigned number, reduced to 15 digits with
            // leading zeros and prefixed with 9; a remainder of 42 gives 9000000000000042, 16
            // digits in all.
            return "9" + (BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0) % 1000000000000000UL).ToString("D15");
        }

        private static string Base64(string text)
        {
            // UTF-8 and then Base64, the form in which the pages pass state, ul and par.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>A student bound to a new openid, and a browser signed in as that openid.</summary>
        private static string NewStudent(out string openid, out HttpClient browser)
        {
            string id = NewNo();
            // FCARDNO is 'K' plus the id, and FAREABANK '3000' is the limit the My page shows. The
            // ID card number and the school code appear on the top-up page.
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FCARDNO, FSEX, FCITY, FAREABANK, QUERUCARDNO, school_id)"
                + " values (@p0, '王五', @p1, '女', '二班', '3000', '510101200002021234', 'SC02')", id, "K" + id);
            // The openid is 'o' plus the id, not random, so the pages' redirects can be predicted
            // from the student.
            openid = "o" + id;
            Site.Exec("insert into w_user (user_type, user_id, open_id, user_ids) values (1, @p0, @p1, @p0)", id, openid);
            browser = Site.Browser();
            Site.SignIn(browser, openid);
            return id;
        }

        /// <summary>The student header the pages show: card no., name, sex, class.</summary>
        private static string Header(string id)
        {
            return "K" + id + " 王五 女 二班";
        }

        private static HttpResponseMessage Get(HttpClient browser, string url)
        {
            return browser.GetAsync(url).Result;
        }

        private static string Page(HttpClient browser, string url)
        {
            var response = Get(browser, url);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Location(HttpResponseMessage response)
        {
            // A 302 is asserted before Location is read, so only requests expected to redirect use
            // this.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers.Location.OriginalString;
        }

        private static string Banks(string page)
        {
            // The inner HTML of the banks list, or empty when the page has none.
            return Regex.Match(page, "<ul class=\"banks\">(.*?)</ul>", RegexOptions.Singleline).Groups[1].Value;
        }

        [Fact]
        public void StudentHomeShowsTheMenuTheNameAndTheQueryBindState()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string url = "/Phone/StudentPay/Default.aspx?oi=" + openid;
            string page = Page(browser, url);
            Assert.Contains("<h1>学生首页</h1>", page);
            Assert.Contains("<p>王五</p>", page);
            foreach (string entry in new[] { "PayFeeList.aspx?oi=" + openid + "\">在线缴费", "QueryPayFeeList.aspx?oi=" + openid + "\">缴费查询",
                "ElectronicBill.aspx?oi=" + openid + "\">电子收据", "ElecInvoice.aspx?oi=" + openid + "\">电子发票" })
                Assert.Contains(entry, page);
            // queryBindState is 0 until DAL.SaveQueryBind binds a phone number to this openid, and
            // 1 on the next load.
            Assert.Contains("id=\"queryBindState\" value=\"0\"", page);

            new DAL().SaveQueryBind("13900000000", openid);
            Assert.Contains("id=\"queryBindState\" value=\"1\"", Page(browser, url));
        }

        [Fact]
        public void MyPagesShowTheStudentTheLimitAndTheEntries()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string index = Page(browser, "/Phone/My/Index.aspx?oi=" + openid);
            Assert.Contains("<p>" + id + " 王五</p>", index);
            // The limit shown is the student's FAREABANK.
            Assert.Contains("缴费限额：3000", index);
            Assert.Contains("MyPayList.aspx?oi=" + openid, index);
            Assert.Contains("../Esignature/Index.aspx?oi=" + openid, index);
            // Notifications are linked by student id, not by openid.
            Assert.Contains("Notification.aspx?sId=" + id, index);

            Assert.Contains("当前学生：" + id, Page(browser, "/Phone/My/MyList.aspx?oi=" + openid));
            Assert.Contains("MyList.aspx?oi=" + openid, Page(browser, "/Phone/My/AddStu.aspx?oi=" + openid));
            // FastPay shows the header line and the registration number.
            string fast = Page(browser, "/Phone/FastPay/Index.aspx?oi=" + openid);
            Assert.Contains(Header(id), fast);
            Assert.Contains("注册号：" + id, fast);
        }

        [Fact]
        public void PayFeeListPassesItsGatesInOrderThenShowsTheStudentAndTheBanks()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string url = "/Phone/StudentPay/PayFeeList.aspx?oi=" + openid;
            // Without a term, the page redirects to the configured TermListUrl.
            Assert.Equal(Site.Setting("TermListUrl") + "?oi=" + openid, Location(Get(browser, url)));

            url += "&term=2024";
            // With a term but no e-signature, it redirects to the signature page and passes the
            // whole requested URL, form-encoded, as u to come back to.
            Assert.Equal("/Phone/Esignature/Index.aspx?u=" + System.Web.HttpUtility.UrlEncode(url) + "&oi=" + openid, Location(Get(browser, url)));
            Site.Exec("insert into w_esignature (StuID, EsType, PicUrl, CreateTime) values (@p0, 1, 'es.jpg', localtimestamp)", id);
            // Once a signature exists, the next gate is the fee plan page named by
            // AddPlanFeePageUrl.
            Assert.Equal("/Phone/ProjectFee/" + Site.Setting("AddPlanFeePageUrl") + "?oi=" + openid, Location(Get(browser, url)));

            // A filled ORGNUM lets the page through. FDELETE '0' reads as 全款, and the isAllFee
            // field takes the IsAllFee setting.
            Site.Exec("update TALVEBEX_CUST_STU set ORGNUM = '住宿', FDELETE = '0' where FTABLENAME = @p0", id);
            string page = Page(browser, url);
            Assert.Contains(Header(id), page);
            Assert.Contains("学期：2024", page);
            Assert.Contains("交费状态：全款", page);
            Assert.Contains("id=\"isAllFee\" value=\"" + Site.Setting("IsAllFee") + "\"", page);
            Assert.Contains(Site.Setting("MsgPay"), page);
            Assert.Equal(11, Regex.Matches(Banks(page), "<li>").Count);
            // The share link passes the student id Base64-encoded as state.
            Assert.Contains("Phone/Default.aspx?state=" + Base64(id), page);

            // FDELETE '1' turns the state to 非全款 and isAllFee to -1.
            Site.Exec("update TALVEBEX_CUST_STU set FDELETE = '1' where FTABLENAME = @p0", id);
            page = Page(browser, url);
            Assert.Contains("交费状态：非全款", page);
            Assert.Contains("id=\"isAllFee\" value=\"-1\"", page);

            // a user with no student goes back to the sign-in
            string nobody = "o" + NewNo();
            var stranger = Site.Browser();
            Site.SignIn(stranger, nobody);
            // The redirect here is to the mixed-case /Phone/Default.aspx, compared exactly.
            Assert.Equal("/Phone/Default.aspx", Location(Get(stranger, "/Phone/StudentPay/PayFeeList.aspx?term=2024&oi=" + nobody)));
        }

        [Fact]
        public void TermListOffersTheBanksAndAQrLinkThatBindsTheStudent()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string page = Page(browser, "/Phone/StudentPay/TermList.aspx?oi=" + openid);
            Assert.Contains("注册号：" + id, page);
            Assert.Contains(Site.Setting("MsgPay"), page);
            Assert.Equal(11, Regex.Matches(Banks(page), "<li>").Count);

            // the share link is read by Phone/Default, which binds its scanner to the student
            string link = Regex.Match(page, "href=\"" + Regex.Escape(Site.Setting("DomainUrl")) + "([^\"]*state=[^\"]*)\"").Groups[1].Value;
            string scanner = "o" + NewNo();
            // The scanner's openid is passed as openid. The answer sends it to PayFeeList without
            // a term and leaves a w_user row binding it to the student.
            Assert.Equal("/Phone/StudentPay/PayFeeList.aspx?oi=" + scanner, Location(Get(Site.Browser(), "/" + link + "&openid=" + scanner)));
            Assert.Equal(id, Site.Scalar("select user_id from w_user where open_id = @p0", scanner));
        }

        [Fact]
        public void PaymentQueriesShowTheStudentAndLinkBack()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string home = "/Phone/StudentPay/Default.aspx?oi=" + openid;
            // ul carries the return page Base64-encoded and URL-escaped, and the 返回 link shows it
            // decoded.
            string query = Page(browser, "/Phone/StudentPay/QueryPayFeeList.aspx?oi=" + openid + "&ul=" + Uri.EscapeDataString(Base64(home)));
            Assert.Contains(Header(id), query);
            Assert.Contains("学期：全部", query);
            Assert.Contains("<a href=\"" + home + "\">返回</a>", query);
            // The orders link is HTML-decoded so that its &amp; separators become &.
            string orders = WebUtility.HtmlDecode(Regex.Match(query, "href=\"(../My/MyPayList.aspx[^\"]*)\"").Groups[1].Value);
            Assert.StartsWith("../My/MyPayList.aspx?oi=" + openid + "&zcid=" + id + "&ul=", orders);

            // from the personal centre: another student of the user, by zcid and term
            string other = NewStudent(out _, out _);
            // zcid and term replace the signed-in student and 全部 in the header.
            string byTerm = Page(browser, "/Phone/StudentPay/QueryPayFeeList.aspx?oi=" + openid + "&zcid=" + other + "&term=2023");
            Assert.Contains(Header(other), byTerm);
            Assert.Contains("学期：2023", byTerm);

            // my payments, reached from the query page's link, link back to it
            string mine = Page(browser, "/Phone/My/" + orders.Substring("../My/".Length));
            Assert.Contains(Header(id), mine);
            // My payments echo IsUseOrderQuery and the Base64 OrderQueryKey in hidden fields and
            // link back to the query page with its ul.
            Assert.Contains("id=\"isUseOrderQuery\" value=\"" + Site.Setting("IsUseOrderQuery") + "\"", mine);
            Assert.Contains("id=\"bsKey\" value=\"" + Base64(Site.Setting("OrderQueryKey")) + "\"", mine);
            Assert.Contains("<a href=\"/Phone/StudentPay/QueryPayFeeList.aspx?oi=" + openid + "&amp;ul=", mine);

            // No row holds the order number 'P' plus the id, yet the page shows it under the
            // student header.
            string info = Page(browser, "/Phone/My/MyPayInfo.aspx?oi=" + openid + "&orId=P" + id);
            Assert.Contains(Header(id), info);
            Assert.Contains("订单号：P" + id, info);

            // refund builds par from the openid, an empty zcId and the order, and reads the page
            // from a fresh browser that is not signed in.
            Func<string, string> refund = order => Page(Site.Browser(), "/Phone/My/Refund.aspx?par=" + Uri.EscapeDataString(Base64(
                "{\"oi\":\"" + openid + "\",\"zcId\":\"\",\"orderId\":\"" + order + "\",\"wxOrderId\":\"W" + id + "\"}")));
            string refunding = refund("P" + id);
            Assert.Contains(Header(id), refunding);
            Assert.Contains("订单号：P" + id + " 支付单号：W" + id, refunding);
            // An empty order number shows no student.
            Assert.DoesNotContain("王五", refund(""));
        }

        [Fact]
        public void ReceiptAndInvoicePagesShowTheStudentAndTheQueries()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string bill = Page(browser, "/Phone/StudentPay/ElectronicBill.aspx?oi=" + openid);
            Assert.Contains("<h1>收据列表</h1>", bill);
            Assert.Contains(Header(id), bill);
            // The button's class is the IsGiveOutUse setting.
            Assert.Contains("class=\"weui-btn " + Site.Setting("IsGiveOutUse") + "\"", bill);

            string invoice = Page(browser, "/Phone/StudentPay/ElecInvoice.aspx?oi=" + openid);
            Assert.Contains("<h1>发票列表</h1>", invoice);
            Assert.Contains(Header(id), invoice);
            // surl is the invoice list URL, form-encoded.
            string back = System.Web.HttpUtility.UrlEncode("/Phone/StudentPay/ElecInvoice.aspx?oi=" + openid);
            Assert.Contains("href=\"ElecInvoiceQuery.aspx?surl=" + back + "\"", invoice);
            Assert.Contains("href=\"FElecInvoiceQuery.aspx?surl=" + back + "\"", invoice);

            foreach (string query in new[] { "ElecInvoiceQuery", "FElecInvoiceQuery" })
            {
                // scode 'a%26b' arrives as a&b and is HTML-encoded back to a&amp;b in the field,
                // and surl comes back decoded as the 返回 link.
                string page = Page(Site.Browser(), "/Phone/StudentPay/" + query + ".aspx?surl=" + back + "&scode=a%26b");
                Assert.Contains("<a href=\"/Phone/StudentPay/ElecInvoice.aspx?oi=" + openid + "\">返回</a>", page);
                Assert.Contains("id=\"scode\" value=\"a&amp;b\"", page);
            }
        }

        [Fact]
        public void QrCodePageNamesTheStudentOfAnEncryptedCode()
        {
            string id = NewStudent(out _, out _);
            // The code is the id and a term joined by '-', encrypted with the wpff app id and
            // secret; a code encrypted with other keys gives an empty name below.
            string code = Util.Encrypt(id + "-2024", Site.Setting("wpff_appId"), Site.Setting("wpff_appSecret"));
            string page = Page(Site.Browser(), "/Phone/StudentPay/GetQRCode.aspx?code=" + code);
            Assert.Contains("<h1>王五</h1>", page);
            Assert.Contains(code, page);

            Assert.Contains("<h1></h1>", Page(Site.Browser(), "/Phone/StudentPay/GetQRCode.aspx?code=" + Util.Encrypt(id, "other-app", "other-secret")));
        }

        [Fact]
        public void MealCardPagesShowTheCardHolderAndTheBanks()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string page = Page(browser, "/Phone/Recharge/AddMoney.aspx?oi=" + openid);
            Assert.Contains(Header(id), page);
            // The ID card number and the school code come from QUERUCARDNO and school_id.
            Assert.Contains("身份证号：510101200002021234 学校：SC02", page);
            Assert.Contains("<input name=\"money\" />", page);
            Assert.Equal(11, Regex.Matches(Banks(page), "<li>").Count);
            // another user's oi: back to the sign-in, with nothing of the student in the answer
            NewStudent(out _, out HttpClient otherBrowser);
            // The other user's browser asks for this openid's page.
            var foreign = otherBrowser.GetAsync("/Phone/Recharge/AddMoney.aspx?oi=" + openid).Result;
            Assert.Equal("/phone/default.aspx", foreign.Headers.Location?.OriginalString);
            Assert.DoesNotContain(Header(id), foreign.Content.ReadAsStringAsync().Result);

            // The top-up history shows the header, the registration number and 学期：全部.
            string history = Page(browser, "/Phone/Recharge/QueryAddMoneyList.aspx?oi=" + openid);
            Assert.Contains(Header(id), history);
            Assert.Contains("注册号：" + id + " 学期：全部", history);
        }
    }
}
