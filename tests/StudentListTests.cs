/*
 * Checks the student-side list pages against orders that the tests write themselves. NewStudent
 * makes a student row and a w_user row that binds a fresh openid to it, with user_ids holding just
 * that id. Order writes a SCHOOL_SKFREE head and SCHOOL_SKFREEENTRY lines, and sums the line
 * amounts into the head's FDEBITTOTAL. Items reduces any HTML fragment to its sorted, tag-free
 * <li> texts, so lists compare regardless of order and markup. Section and Href cut out a
 * captioned block or a link that later requests follow. Most tests also show that a student of
 * another openid sees none of the first student's rows.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The lists the student pages show: paid fees, my payments and one payment, receipts and e-invoices,
    /// top-ups, the refund of an order, and the students bound to a user.</summary>
    public class StudentListTests
    {
        private static string NewId(string prefix)
        {
            // The prefix followed by 16 hex digits of a fresh Guid.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        /// <summary>A student bound to a new openid, and a browser signed in as that openid.</summary>
        private static string NewStudent(out string openid, out HttpClient browser)
        {
            string id = NewId("S");
            // Every student here is 赵六 of class 三班 with card 'K', so the tests tell students apart
            // by id and not by name.
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FCARDNO, FSEX, FCITY) values (@p0, '赵六', 'K', '男', '三班')", id);
            openid = NewId("o");
            // user_ids starts as the student's own id; the MyStudents test rewrites it as a
            // comma-separated list.
            Site.Exec("insert into w_user (user_type, user_id, open_id, user_ids) values (1, @p0, @p1, @p0)", id, openid);
            browser = Site.Browser();
            Site.SignIn(browser, openid);
            return id;
        }

        /// <summary>An online order of the student with its lines ("item type amount"), paid with a bank serial
        /// unless waiting; gives its order number.</summary>
        private static string Order(string stu, string term, bool paid, params string[] lines)
        {
            string no = NewId("M");
            // The head's total is the sum of each line's third word, so '学费 学杂费 1000' and '书费 代收费
            // 200' give 1200. A paid order gets a null FCHECKERID and the serial 'W' plus its
            // number. A waiting order gets '待支付' and a null serial, because nullif turns the empty
            // strings into NULL. returning ID gives the key that the lines point to through PARID.
            int id = Convert.ToInt32(Site.Scalar(@"insert into SCHOOL_SKFREE (MARKETBH, MARKETID, ITEMBH, ITEMMC, FDEBITTOTAL, FMEMO, FCHECKERID, REZF_LSH)
                values (@p0, @p1, @p2, '赵六', @p3, '学杂费', nullif(@p4, ''), nullif(@p5, '')) returning ID",
                no, term, stu, lines.Sum(l => decimal.Parse(l.Split(' ')[2])), paid ? "" : "待支付", paid ? "W" + no : ""));
            // Each line splits on spaces into item, type and amount, so item and type names must
            // not contain spaces.
            foreach (string[] l in lines.Select(l => l.Split(' ')))
                Site.Exec("insert into SCHOOL_SKFREEENTRY (PARID, ITEMMC, FTYPE, FMONEY) values (@p0, @p1, @p2, @p3)", id, l[0], l[1], decimal.Parse(l[2]));
            return no;
        }

        private static string Page(HttpClient browser, string url)
        {
            var response = browser.GetAsync(url).Result;
            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Post(HttpClient browser, string url, string form)
        {
            // The form goes out as a raw url-encoded string, so callers escape values themselves,
            // as the refund test does for par.
            return browser.PostAsync(url, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The list items of a piece of a page, their tags dropped.</summary>
        private static string[] Items(string html)
        {
            // Tags become spaces and runs of whitespace collapse, so '<li><a>X</a> 1.00</li>'
            // reads 'X 1.00'. The ordinal sort makes comparisons independent of page order and
            // culture.
            return Regex.Matches(html, "<li>(.*?)</li>", RegexOptions.Singleline).Cast<Match>()
                .Select(m => Regex.Replace(Regex.Replace(m.Groups[1].Value, "<[^>]*>", " "), "\\s+", " ").Trim()).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        private static string Section(string page, string caption)
        {
            // Takes what lies between the caption's <h2> and the next <h2>. A block with no later
            // <h2> gives an empty string, and the caption is used as a regex.
            return Regex.Match(page, "<h2>" + caption + "</h2>(.*?)<h2>", RegexOptions.Singleline).Groups[1].Value;
        }

        private static string Href(string page, string pattern)
        {
            // The pattern is a regex for the start of the link, and the first matching href is
            // taken. It is HTML-decoded so that &amp; becomes & before it is requested or parsed;
            // no match gives an empty string.
            return System.Net.WebUtility.HtmlDecode(Regex.Match(page, "href=\"(" + pattern + "[^\"]*)\"").Groups[1].Value);
        }

        [Fact]
        public void PaidFeesAreListedBySectionForAllTermsOrOne()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            Order(id, "2024", true, "学费 学杂费 1000", "书费 代收费 200");
            Order(id, "2025", true, "学费 学杂费 1200", "住宿费 学杂费 600");
            // This waiting 300 order is left out of every list below.
            Order(id, "2025", false, "书费 代收费 300");
            string page = Page(browser, "/Phone/StudentPay/QueryPayFeeList.aspx?oi=" + openid);
            // Paid lines are grouped by type: 学杂费 lines under the 学费 heading and 代收费 lines under
            // their own, each showing term, item and amount.
            Assert.Equal(Items("<li>2024 学费 1000.00</li><li>2025 学费 1200.00</li><li>2025 住宿费 600.00</li>"), Items(Section(page, "学费")));
            Assert.Equal(new[] { "2024 书费 200.00" }, Items(Section(page, "代收费")));

            // With zcid and term, only the later term's paid lines remain. That term's only 代收费
            // line belongs to a waiting order, so its section is empty.
            page = Page(browser, "/Phone/StudentPay/QueryPayFeeList.aspx?oi=" + openid + "&zcid=" + id + "&term=2025");
            Assert.Equal(Items("<li>2025 学费 1200.00</li><li>2025 住宿费 600.00</li>"), Items(Section(page, "学费")));
            Assert.Empty(Items(Section(page, "代收费")));

            NewStudent(out string other, out HttpClient otherBrowser);
            Assert.Empty(Items(Page(otherBrowser, "/Phone/StudentPay/QueryPayFeeList.aspx?oi=" + other)));
        }

        [Fact]
        public void MyPaymentsListTheOrdersWithTheirLinksAndOnePaymentShowsItsOrder()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string first = Order(id, "2024", true, "学费 学杂费 1000");
            string second = Order(id, "2025", true, "学费 学杂费 1200");
            string waiting = Order(id, "2025", false, "书费 代收费 300");
            // Unlike the fee list, this page shows waiting orders too. Paid rows carry 交易成功 and
            // the receipt and refund links; the waiting row carries 失败 and only 订单查询.
            string page = Page(browser, "/Phone/My/MyPayList.aspx?oi=" + openid);
            string[] rows = Items(page);
            Assert.Equal(3, rows.Length);
            Assert.Contains(rows, r => r.StartsWith(first) && r.Contains("1000.00 学杂费 交易成功 订单查询 收据 退费"));
            Assert.Contains(rows, r => r.StartsWith(waiting) && r.EndsWith("300.00 学杂费 失败 订单查询"));

            // The page carries OrderQueryKey Base64-encoded and then URL-escaped in each receipt
            // link.
            string bsKey = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(Site.Setting("OrderQueryKey"))));
            // The receipt link names the order by its numeric ID, not by its order number.
            object receipt = Site.Scalar("select ID from SCHOOL_SKFREE where MARKETBH = @p0", second);
            Assert.Contains("href=\"../StudentPay/PayBillDownload.aspx?no=" + receipt + "&amp;bsKey=" + bsKey + "\"", page);
            // par is Base64 of a JSON object naming the openid, the student, the order number and
            // its bank serial; the test expects the first Refund link to belong to the second
            // order.
            string par = Uri.UnescapeDataString(Href(page, "Refund.aspx\\?par=").Substring("Refund.aspx?par=".Length));
            Assert.Equal("{\"oi\":\"" + openid + "\",\"zcId\":\"" + id + "\",\"orderId\":\"" + second + "\",\"wxOrderId\":\"W" + second + "\"}",
                Encoding.UTF8.GetString(Convert.FromBase64String(par)));

            // The MyPayInfo link is followed as the page wrote it, picked out by its orId.
            string info = Page(browser, "/Phone/My/" + Href(page, "MyPayInfo.aspx\\?[^\"]*orId=" + second));
            Assert.Contains("订单号：" + second, info);
            // A single item: the order row with its amount, name, type and state.
            Assert.Single(Items(info), r => r.StartsWith(second) && r.EndsWith("1200.00 赵六 学杂费 交易成功"));

            // A fresh student of another openid sees an empty list. The redirect checks below read
            // Location with ?. so that a missing redirect fails the comparison instead of
            // throwing.
            NewStudent(out string other, out HttpClient otherBrowser);
            Assert.Empty(Items(Page(otherBrowser, "/Phone/My/MyPayList.aspx?oi=" + other)));
            // another user's student by zcid: back to the sign-in
            foreach (string url in new[] { "MyPayList.aspx?oi=" + other + "&zcid=" + id, "MyPayInfo.aspx?oi=" + other + "&zcid=" + id + "&orId=" + second })
                Assert.Equal("/phone/default.aspx", otherBrowser.GetAsync("/Phone/My/" + url).Result.Headers.Location?.OriginalString);
        }

        [Fact]
        public void ReceiptsListThePaidOrdersAndInvoicesThoseWithAnInvoiceNumber()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string[] paid = { Order(id, "2024", true, "学费 学杂费 1000"), Order(id, "2025", true, "学费 学杂费 1200"), Order(id, "2025", true, "书费 代收费 200") };
            Order(id, "2025", false, "书费 代收费 300");
            // Only the first two paid orders get an invoice number, 'FP' plus the order number.
            Site.Exec("update SCHOOL_SKFREE set FPIAOHAO = 'FP' || MARKETBH where MARKETBH in (@p0, @p1)", paid[0], paid[1]);

            string bills = Page(browser, "/Phone/StudentPay/ElectronicBill.aspx?oi=" + openid);
            // Receipts list all three paid orders and skip the waiting one; only the first word of
            // each row, the order number, is compared.
            Assert.Equal(Items(string.Concat(paid.Select(no => "<li>" + no + "</li>"))), Items(bills).Select(r => r.Split(' ')[0]));
            // The first receipt link opens a page that shows an image under /images/bill/.
            Assert.Contains("/images/bill/", Page(browser, "/Phone/StudentPay/" + Href(bills, "PayBillDownload.aspx\\?no=")));

            string invoices = Page(browser, "/Phone/StudentPay/ElecInvoice.aspx?oi=" + openid);
            // The return path is encoded with HttpUtility.UrlEncode to match the surl that the
            // page writes.
            string back = System.Web.HttpUtility.UrlEncode("/Phone/StudentPay/ElecInvoice.aspx?oi=" + openid);
            foreach (string no in paid.Take(2))
            {
                Assert.Contains("href=\"ElecInvoiceQuery.aspx?surl=" + back + "&amp;scode=FP" + no + "\"", invoices);
                Assert.Contains("href=\"FElecInvoiceQuery.aspx?surl=" + back + "&amp;scode=FP" + no + "\"", invoices);
            }
            // Only the two numbered invoices give list items; the third paid order, with no
            // FPIAOHAO, has none.
            Assert.Equal(2, Regex.Matches(invoices, "<li>FP").Count);

            NewStudent(out string other, out HttpClient otherBrowser);
            Assert.Empty(Items(Page(otherBrowser, "/Phone/StudentPay/ElectronicBill.aspx?oi=" + other)));
            Assert.DoesNotContain("scode=", Page(otherBrowser, "/Phone/StudentPay/ElecInvoice.aspx?oi=" + other));
        }

        [Fact]
        public void TopUpHistoryListsThePaidTopUps()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            string[] topUps = { NewId("C"), NewId("C"), NewId("C") };
            // @p3 is the student for all three rows. Two are paid, with a null FCHECKERID, and the
            // 30 one waits.
            Site.Exec("insert into SCHOOL_MEALCARD (MARKETBH, ITEMBH, FMONEY, FCHECKERID) values (@p0, @p3, 50, null), (@p1, @p3, 80, null), (@p2, @p3, 30, '待支付')",
                topUps[0], topUps[1], topUps[2], id);
            string[] rows = Items(Page(browser, "/Phone/Recharge/QueryAddMoneyList.aspx?oi=" + openid));
            // The waiting top-up is left out, leaving the 50.00 and 80.00 rows.
            Assert.Equal(2, rows.Length);
            Assert.Contains(rows, r => r.StartsWith(topUps[0]) && r.EndsWith(" 50.00"));
            Assert.Contains(rows, r => r.StartsWith(topUps[1]) && r.EndsWith(" 80.00"));

            NewStudent(out string other, out HttpClient otherBrowser);
            Assert.Empty(Items(Page(otherBrowser, "/Phone/Recharge/QueryAddMoneyList.aspx?oi=" + other)));
        }

        [Fact]
        public void RefundAsksBackTheChosenLinesOnceAndAnOrderWithNothingLeftIsRefused()
        {
            string id = NewStudent(out string openid, out HttpClient browser);
            // Both lines are named 学费 but differ in type, so only their line ids tell them apart
            // on the refund page.
            string no = Order(id, "2025", true, "学费 学杂费 1000", "学费 代收费 200");
            string refund = "/Phone/My/" + Href(Page(browser, "/Phone/My/MyPayList.aspx?oi=" + openid), "Refund.aspx\\?par=");
            string page = Page(browser, refund);
            Assert.Equal(new[] { "2025 学费 1000.00", "2025 学费 200.00" }, Items(page));
            // The checkbox value of the 200.00 line is its id, which is sent as fid to ask back
            // that line alone.
            string book = Regex.Match(page, "value=\"(\\d+)\" /> 2025 学费 200.00").Groups[1].Value;
            // par is unescaped and then escaped again, because Href HTML-decoded the link but left
            // its URL escapes in place.
            string form = "orderId=" + no + "&wxOrderId=W" + no + "&par=" + Uri.EscapeDataString(Uri.UnescapeDataString(refund.Substring(refund.IndexOf("par=") + 4))) + "&fid=" + book;

            string answer = Post(browser, "/Phone/My/AddRefund.aspx?oi=" + openid, form);
            Assert.Contains("alert('退费申请已提交", answer);
            // After submitting, the answer sends the user back to the same Refund page, written
            // relative to /Phone/My/.
            Assert.Contains("window.location.href='" + refund.Substring("/Phone/My/".Length) + "'", answer);
            // The refund is a new SCHOOL_SKFREE row created by '退费' that holds the order number in
            // FMEMO, the negative amount, '待审核' and the order's bank serial: -200.00 for the one
            // line.
            Assert.Equal("-200.00|待审核|W" + no, Site.Scalar("select FDEBITTOTAL || '|' || FCHECKERID || '|' || REZF_LSH from SCHOOL_SKFREE where CREATE_BY = '退费' and FMEMO = @p0", no));
            // the 学杂费 学费 of the same name is not asked back
            Assert.Equal(new[] { "2025 学费 0.00", "2025 学费 1000.00" }, Items(Page(browser, refund)));

            // the line asked back already, and a waiting order's, leave nothing to refund
            Assert.Contains("alert('此订单没有可退的费用')", Post(browser, "/Phone/My/AddRefund.aspx?oi=" + openid, form));
            // There is still one refund row, so the second post added none.
            Assert.Equal(1L, Site.Scalar("select count(*) from SCHOOL_SKFREE where CREATE_BY = '退费' and FMEMO = @p0", no));
            string waiting = Order(id, "2025", false, "书费 代收费 300");
            // A hand-built par for the waiting order with an empty zcId; its Refund page offers no
            // lines.
            string wpar = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"oi\":\"" + openid + "\",\"zcId\":\"\",\"orderId\":\"" + waiting + "\",\"wxOrderId\":\"W\"}"));
            Assert.Empty(Items(Page(browser, "/Phone/My/Refund.aspx?par=" + Uri.EscapeDataString(wpar))));
        }

        [Fact]
        public void MyStudentsListsTheBoundStudentsAndRemovesOne()
        {
            string a = NewStudent(out string openid, out HttpClient browser), b = NewId("S"), c = NewId("S");
            // Two more students with names but no class or card, bound only once user_ids lists
            // them.
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC) values (@p0, '钱七'), (@p1, '孙八')", b, c);
            // user_ids becomes 'b,a,c'. The page marks every student except the openid's own
            // user_id with 移除.
            Site.Exec("update w_user set user_ids = @p0 where open_id = @p1", b + "," + a + "," + c, openid);
            string page = Page(browser, "/Phone/My/MyList.aspx?oi=" + openid);
            Assert.Equal(Items("<li>" + a + " 赵六</li><li>" + b + " 钱七 移除</li><li>" + c + " 孙八 移除</li>"), Items(page));

            // Removing b and then c shrinks user_ids back to a alone.
            foreach (string removed in new[] { b, c })
                Assert.Contains("alert('移除成功！');window.location.href='MyList.aspx?oi=" + openid + "'",
                    Post(browser, "/Phone/My/DelStu.aspx?oi=" + openid, "stu=" + removed));
            Assert.Equal(a, Site.Scalar("select user_ids from w_user where open_id = @p0", openid));
            // a student not in the list, or none, removes nothing
            foreach (string removed in new[] { b, "" })
                Assert.Contains("alert('移除失败！')", Post(browser, "/Phone/My/DelStu.aspx?oi=" + openid, "stu=" + removed));
            // Both failed removals left user_ids unchanged.
            Assert.Equal(a, Site.Scalar("select user_ids from w_user where open_id = @p0", openid));
            Assert.Equal(new[] { a + " 赵六" }, Items(Page(browser, "/Phone/My/MyList.aspx?oi=" + openid)));

            // An openid with no w_user row lists nothing.
            string nobody = NewId("o");
            var stranger = Site.Browser();
            Site.SignIn(stranger, nobody);
            Assert.Empty(Items(Page(stranger, "/Phone/My/MyList.aspx?oi=" + nobody)));
        }
    }
}
