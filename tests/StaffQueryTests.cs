/*
 * Drives the staff pages end to end through signed-in HttpClient browsers. Each test seeds its own
 * rows with Site.Exec, using ids built from fresh Guids so its data stays apart from other tests'
 * rows in the shared tables. It then fetches or posts a page and asserts on the returned HTML or
 * on the redirect. SignedIn binds a new openid in w_user to a staff or student id and signs the
 * browser in, so it runs before any page of the test is requested. Order marks a paid order with a
 * null FCHECKERID and a waiting one with the waiting text, which is how the tests tell them apart.
 * Rows, a regex count of table rows, is the measure most list assertions use.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>What the staff and project-fee pages are for: the head teacher's class query and attendance, the
    /// finance counts, the leader's query and the fee plan that PayFeeList waits for.</summary>
    public class StaffQueryTests
    {
        /// <summary>
        /// Appends the first 12 hex digits of a fresh Guid to the prefix; format "N" has no dashes,
        /// so "T" gives a 13-character id such as T followed by 12 hex digits.
        /// </summary>
        private static string NewId(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>A browser signed in as a new openid bound to userId.</summary>
        private static HttpClient SignedIn(string userId, out string openid)
        {
            openid = NewId("o");
            // Every user starts as user_type 1; the head-teacher test raises its user to 2 before
            // following a student on to its orders.
            Site.Exec("insert into w_user (user_type, user_id, open_id) values (1, @p0, @p1)", userId, openid);
            var browser = Site.Browser();
            Site.SignIn(browser, openid);
            return browser;
        }

        private static string NewStaff(string name)
        {
            string id = NewId("T");
            // STUFF_NAME is the value the head-teacher test writes into the class row's
            // FMASTERNAME to tie the teacher to the class.
            Site.Exec("insert into PRP_STUFF_INFO (AUTOID, STUFF_NAME, FTYPE) values (@p0, @p1, '新建')", id, name);
            return id;
        }

        private static string NewStudent(string cls)
        {
            string id = NewId("S");
            // MC is built in SQL as '学生' joined to the id, so student S… shows as 学生S…, which the
            // pages are checked against. FCITY holds the class, and FCARDNO is the constant 'C'
            // that the orders page shows before the name.
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FCARDNO, FSEX, FCITY, FTYPE) values (@p0, '学生' || @p0, 'C', '男', @p1, '新建')", id, cls);
            return id;
        }

        /// <summary>An order of the student; paid unless waiting is given.</summary>
        private static void Order(string student, string term, decimal money, string day, string waiting = null)
        {
            // The cast to object lets ?? choose between the string and DBNull, so a paid order
            // stores NULL in FCHECKERID. FDATE is cast to timestamp in SQL, so the day can be
            // passed as text. A fresh MARKETBH makes each call a separate order.
            Site.Exec("insert into SCHOOL_SKFREE (MARKETBH, MARKETID, ITEMBH, FDEBITTOTAL, FDATE, FCHECKERID) values (@p0, @p1, @p2, @p3, @p4::timestamp, @p5)",
                NewId("B"), term, student, money, day, (object)waiting ?? DBNull.Value);
        }

        private static string Get(HttpClient browser, string path)
        {
            var response = browser.GetAsync(path).Result;
            // Any answer but 200, such as the 302 redirects other tests expect, fails here instead
            // of in a later Contains.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static HttpResponseMessage Post(HttpClient browser, string path, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // fields must come in name, value pairs: index i is a field name and i + 1 its value.
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return browser.PostAsync(path, new FormUrlEncodedContent(form)).Result;
        }

        private static int Rows(string page, string text)
        {
            // Counts each "<tr><td>" followed on the same line by the text. [^\n]* keeps a match
            // inside one row, so two rows that contain the term give 2.
            return Regex.Matches(page, "<tr><td>[^\n]*" + Regex.Escape(text)).Count;
        }

        /// <summary>Two classes with a paid order in the term each, and the term.</summary>
        private static string PaidInTwoClasses(string day)
        {
            string term = NewId("M");
            // The class names are the term prefixed with 甲 and 乙, so a by-class report of the term
            // shows these classes with 100.00 and 250.00.
            Order(NewStudent("甲" + term), term, 100, day);
            Order(NewStudent("乙" + term), term, 250, day);
            return term;
        }

        [Fact]
        public void HeadTeacherQueriesTheStudentsOfHisClassByTermAndState()
        {
            // The staff name is what ties the teacher to the class: the class row below names it
            // in FMASTERNAME.
            string name = NewId("师"), openid;
            var browser = SignedIn(NewStaff(name), out openid);
            string cls = NewId("班"), term = NewId("M"), paid = NewStudent(cls), unpaid = NewStudent(cls);
            Site.Exec("insert into TALVEBEX_STOCK_STU (MC, FMASTERNAME) values (@p0, @p1)", cls, name);
            Order(paid, term, 100, "2001-02-03");
            Order(unpaid, term, 80, "2001-02-03", "待支付");
            // The class name is escaped because it holds non-ASCII text; term and openid are plain
            // hex ids.
            string query = "/Phone/HeadMasterQuery/Default.aspx?oi=" + openid + "&cls=" + Uri.EscapeDataString(cls) + "&term=" + term;

            // state=0 lists both students, while state=2 below keeps only the one without a paid
            // order.
            string page = Get(browser, query + "&state=0");
            Assert.Contains("<option selected>" + cls + "</option>", page);
            Assert.Contains("<option selected>" + term + "</option>", page);
            // The &amp; separators show that the link is HTML-encoded in the page.
            Assert.Contains("QueryPayFeeList.aspx?oi=" + openid + "&amp;zcid=" + paid + "&amp;term=" + term + "&amp;ul=", page);
            Assert.Contains(paid + " 学生" + paid + "</a></td><td>100.00</td><td>已交", page);
            // The waiting order's 80 is not counted, so a student with only a waiting order shows
            // 0 and 未交.
            Assert.Contains(unpaid + " 学生" + unpaid + "</a></td><td>0</td><td>未交", page);
            page = Get(browser, query + "&state=2");
            Assert.DoesNotContain(paid, page);
            Assert.Contains(unpaid, page);
            // the head teacher (user type 2) follows a student on to its orders
            Site.Exec("update w_user set user_type = 2 where open_id = @p0", openid);
            // Card 'C' and the name 学生 plus the id head the orders page of that student.
            Assert.Contains("C 学生" + paid, Get(browser, "/Phone/My/MyPayList.aspx?oi=" + openid + "&zcid=" + paid));
            // a class of another head teacher shows nobody
            string other = NewId("班");
            NewStudent(other);
            // The other class has a student but no row naming this teacher as its master, so no
            // student link is listed.
            Assert.Equal(0, Rows(Get(browser, "/Phone/HeadMasterQuery/Default.aspx?oi=" + openid + "&cls=" + Uri.EscapeDataString(other) + "&term=" + term + "&state=0"), "QueryPayFeeList"));
        }

        [Fact]
        public void AttendanceIsSavedAndListedPunchesTooAndAnEmptyDateIsRefused()
        {
            string name = NewId("师"), openid, student = NewStudent("一班");
            var browser = SignedIn(NewStaff(name), out openid);
            string list = "/Phone/HeadMasterQuery/DakaList.aspx?oi=" + openid + "&zcid=" + student + "&teacher=";
            // Each type saves one leave. Its begin day is built from the type digit, and the list
            // later shows the two leaves as 病假 and 事假, both 审批中.
            foreach (string type in new[] { "1", "2" })
            {
                var saved = Post(browser, "/Phone/HeadMasterQuery/SaveStuDaka.aspx?oi=" + openid, "zcid", student, "teacher", name, "type", type, "begTime", "2026-05-0" + type, "endTime", "2026-05-06", "remark", "备注" + type);
                Assert.Equal(HttpStatusCode.Found, saved.StatusCode);
                // The redirect carries the teacher name URL-escaped, so it is unescaped before it
                // is compared with the raw list URL.
                Assert.Equal(list + name, Uri.UnescapeDataString(saved.Headers.Location.OriginalString));
            }
            // An empty begTime is answered with an alert script instead of a redirect and saves
            // nothing: the list still counts only two leaves.
            var refused = Post(browser, "/Phone/HeadMasterQuery/SaveStuDaka.aspx?oi=" + openid, "zcid", student, "teacher", name, "type", "1", "begTime", "", "endTime", "2026-05-06");
            Assert.Contains("alert('请选择开始和结束日期')", refused.Content.ReadAsStringAsync().Result);
            // SaveKaoQin takes only a remark; the 到校 and 离校 punches come back in the list as two
            // 正常 rows.
            foreach (string reason in new[] { "到校", "离校" })
                Assert.Equal(HttpStatusCode.Found, Post(browser, "/Phone/HeadMasterQuery/SaveKaoQin.aspx?oi=" + openid, "remark", reason).StatusCode);

            // The name is escaped here but raw in the redirect comparison above; both reach the
            // same list.
            string page = Get(browser, list + Uri.EscapeDataString(name));
            Assert.Equal(2, Rows(page, "审批中"));
            Assert.Contains("<td>病假</td>", page);
            Assert.Contains("<td>事假</td>", page);
            Assert.Equal(2, Rows(page, "<td>正常</td>"));
            Assert.Contains("<td>离校</td>", page);
        }

        [Fact]
        public void FinanceCountsTheTakingsBetweenThePostedDatesAndQueriesTheTermByClass()
        {
            string openid;
            var browser = SignedIn(NewStaff("赵会计"), out openid);
            // The first day holds the two classes' 100 and 250. A 丙 student adds a paid 40 and a
            // waiting 70 on the second day and a paid 90 on the third.
            string term = PaidInTwoClasses("2002-03-03"), student = NewStudent("丙" + term);
            Order(student, term, 40, "2002-03-04");
            Order(student, term, 70, "2002-03-04", "待支付");
            Order(student, term, 90, "2002-03-05");
            // Counting the first two days gives one row per day, 2 orders for 350.00 (100 + 250)
            // and then 1 for 40.00. The waiting 70 and the out-of-range 90 are left out.
            var counted = Post(browser, "/Phone/FinanceCount/Default.aspx?oi=" + openid, "begTime", "2002-03-03", "endTime", "2002-03-04");
            string page = counted.Content.ReadAsStringAsync().Result;
            Assert.Contains("name=\"begTime\" value=\"2002-03-03\"", page);
            // The day prefix matches only the per-day rows, so 2 shows that the third day falls
            // outside the range.
            Assert.Equal(2, Rows(page, "2002-03-0"));
            Assert.Contains("<tr><td>2002-03-03</td><td>2</td><td>350.00</td></tr>", page);
            Assert.Contains("<tr><td>2002-03-04</td><td>1</td><td>40.00</td></tr>", page);
            // a cleared date is taken as not given
            page = Post(browser, "/Phone/FinanceCount/Default.aspx?oi=" + openid, "begTime", "", "endTime", "").Content.ReadAsStringAsync().Result;
            // With both dates cleared, begTime falls back to the first of January of the current
            // year, as the echoed form value shows.
            Assert.Contains("name=\"begTime\" value=\"" + DateTime.Now.Year + "-01-01\"", page);

            // sel=1 groups by class. The three rows are the 甲, 乙 and 丙 classes of the term, and
            // 乙's single paid order sums to 250.00.
            page = Get(browser, "/Phone/FinanceCount/Index.aspx?oi=" + openid + "&sel=1&term=" + term);
            Assert.Contains("<option value=\"1\" selected>按班级</option>", page);
            Assert.Equal(3, Rows(page, term));
            Assert.Contains("<tr><td>乙" + term + "</td><td>1</td><td>250.00</td></tr>", page);
        }

        [Fact]
        public void LeaderQueriesTheTermsTakingsByClass()
        {
            string openid, term = PaidInTwoClasses("2001-02-03");
            // Here sel carries the term itself, while on the finance index sel picks the grouping.
            string page = Get(SignedIn(NewStaff("孙校长"), out openid), "/Phone/Leader/Default.aspx?oi=" + openid + "&sel=" + term);
            Assert.Contains("<option selected>" + term + "</option>", page);
            // Two rows, one for each class made by PaidInTwoClasses, each with its order count and
            // total.
            Assert.Equal(2, Rows(page, term));
            Assert.Contains("<tr><td>甲" + term + "</td><td>1</td><td>100.00</td></tr>", page);
        }

        [Fact]
        public void FeePlanSavedWithItsAccommodationLetsTheStudentPayAndListsItsLines()
        {
            string openid, student = NewStudent("一班");
            var browser = SignedIn(student, out openid);
            // An e-signature of type 1 clears PayFeeList's signature gate, so the next gate met is
            // the fee plan.
            Site.Exec("insert into w_esignature (StuID, EsType, PicUrl, CreateTime) values (@p0, 1, 'es.jpg', localtimestamp)", student);
            // A plan row with FPAYWAY '其他' and a 住宿类别 already exists, yet PayFeeList still
            // redirects to AddFee, so that row alone does not pass the gate.
            Site.Exec("insert into SCHOOL_PLAN (FTABLENAME, FPAYWAY, 住宿类别) values (@p0, '其他', '单间')", student);
            string pay = "/Phone/StudentPay/PayFeeList.aspx?term=2024&oi=" + openid, plan = "/Phone/ProjectFee/Zaltatra/AddFee.aspx?oi=" + openid;
            Assert.Equal(plan, browser.GetAsync(pay).Result.Headers.Location.OriginalString);
            // The AddFee form posts to SavePlan one folder up, hence the ../ in its action.
            Assert.Contains("action=\"../SavePlan.aspx?oi=" + openid + "\"", Get(browser, plan));

            string save = "/Phone/ProjectFee/SavePlan.aspx?oi=" + openid;
            // An empty ORGNUM is refused with an alert that sends the user back to the plan page,
            // and PayFeeList keeps redirecting there.
            var refused = Post(browser, save, "ORGNUM", "", "FFREEITEM11", "是", "FFREEITEM21", "3000", "FFREEITEM31", "否", "FFREEITEM10", "");
            Assert.Contains("alert('请选择住宿类别');window.location.href='" + plan + "'", refused.Content.ReadAsStringAsync().Result);
            Assert.Equal(plan, browser.GetAsync(pay).Result.Headers.Location.OriginalString);

            // With ORGNUM filled, the plan is saved and SavePlan redirects to PayFeeList without a
            // term; the gated URL with its term then answers 200.
            var saved = Post(browser, save, "ORGNUM", "标准间", "FFREEITEM11", "是", "FFREEITEM21", "3000", "FFREEITEM31", "否", "FFREEITEM10", "");
            Assert.Equal("/Phone/StudentPay/PayFeeList.aspx?oi=" + openid, saved.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.OK, browser.GetAsync(pay).Result.StatusCode);
            // Posting only FFREEITEM9 still redirects, and its answer joins the same saved line as
            // 自愿购买床上用品 是.
            Assert.Equal(HttpStatusCode.Found, Post(browser, save, "FFREEITEM9", "是").StatusCode);   // Cyraro's bedding

            string lines = Get(browser, "/Phone/ProjectFee/SY/FeeList.aspx?oi=" + openid);
            // The older 其他 row stays a line of its own. The saved plan is one 迎新报名 line holding
            // the accommodation, 助学贷款 是 3000.00, 缓交学费 否 and the bedding answer.
            Assert.Contains("<tr><td>其他</td><td>住宿类别 单间</td>", lines);
            Assert.Contains("<tr><td>迎新报名</td><td>住宿类别 标准间</td><td>助学贷款 是 3000.00</td><td>缓交学费 否 </td><td>自愿购买床上用品 是</td></tr>", lines);

            // a plan saved by Cyraro's form alone lets the student pay too
            string other = NewStudent("一班");
            browser = SignedIn(other, out openid);
            Site.Exec("insert into w_esignature (StuID, EsType, PicUrl, CreateTime) values (@p0, 1, 'es.jpg', localtimestamp)", other);
            // Only FFREEITEM9 is posted, with no ORGNUM, and the post is not refused the way the
            // empty ORGNUM was above.
            Assert.Equal(HttpStatusCode.Found, Post(browser, "/Phone/ProjectFee/SavePlan.aspx?oi=" + openid, "FFREEITEM9", "否").StatusCode);
            Assert.Equal(HttpStatusCode.OK, browser.GetAsync("/Phone/StudentPay/PayFeeList.aspx?term=2024&oi=" + openid).Result.StatusCode);
        }
    }
}
