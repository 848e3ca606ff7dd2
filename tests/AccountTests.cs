/*
 * Drives the account pages over HTTP with the Site helpers, writing rows straight into the
 * database and reading them back to check what a request bound, switched or removed. Each test
 * makes its own openids and student numbers with NewId so tests do not collide on shared tables.
 * Users are bound either through DAL.SaveWeiXinUser or through the QR-link flow, and the checks
 * run on page bodies or on the 302 Location the pages answer with. BoundStudent flattens a user's
 * w_user row into one string, so one assertion covers the current student, the student list and
 * the user type.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>Sign-in and account pages: Phone/Default, Bind/UserBind, Bind/UserAgreement, UserDel and the
    /// WeChat master page's guard.</summary>
    public class AccountTests
    {
        /// <summary>
        /// xUnit builds a fresh instance for each test, so the connection string is set before any
        /// DAL call the test makes.
        /// </summary>
        public AccountTests()
        {
            DynamicUpdate.DynamicUpdate.ConnStr = Site.ConnString;
        }

        private static string NewId(string prefix)
        {
            // Takes the first 16 of the 32 hex digits of a new GUID, so NewId("S") gives a
            // 17-character id: S followed by 16 hex digits.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        /// <summary>The school's name as the pages read it (SchoolName and DispSchoolName are empty).</summary>
        private static string SchoolName()
        {
            // Seeds a name only when the table is empty and keeps any value already stored; the
            // read returns the first row, so tests compare pages against the stored value, not the
            // literal.
            Site.Exec("insert into PRP_SYS_PARA (SOFTUSEDW) select '测试学院' where not exists (select 1 from PRP_SYS_PARA)");
            return (string)Site.Scalar("select SOFTUSEDW from PRP_SYS_PARA limit 1");
        }

        private static string NewStudent(string fastPay)
        {
            string id = NewId("S");
            // fastPay goes into FDELETE; the cast to object lets ?? choose between a string and
            // DBNull.Value, so a null argument is written as SQL NULL.
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FDELETE) values (@p0, '张三', @p1)", id, (object)fastPay ?? DBNull.Value);
            return id;
        }

        private static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Location(HttpResponseMessage response)
        {
            // The pages are expected to answer with the 302 itself, so the status is checked
            // before the header is read; OriginalString keeps the relative URL as sent.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers.Location.OriginalString;
        }

        private static string BoundStudent(string openid)
        {
            // Joins the row as user_id|user_ids|user_type, e.g. S1|S1,S2|1; coalesce turns a
            // missing list into an empty field, and an openid with no row yields null.
            return (string)Site.Scalar("select user_id || '|' || coalesce(user_ids, '') || '|' || user_type from w_user where open_id = @p0", openid);
        }

        [Fact]
        public void SignsInShowsTheMenuAndSendsAFastPayStudentOn()
        {
            string name = SchoolName();
            var home = Site.SignIn(Site.Browser(), NewId("o"));
            Assert.Equal(HttpStatusCode.OK, home.StatusCode);
            string page = Body(home);
            Assert.Contains("<title>" + name + "</title>", page);
            Assert.Contains("学生缴费", page);
            Assert.Contains("一卡通充值", page);
            // An unbound openid gets the menu without the unbind link.
            Assert.DoesNotContain("UserDel.aspx", page);

            // a bound student stays on the menu unless the student's fast-pay state is on
            string slow = NewId("o"), fast = NewId("o");
            new DAL().SaveWeiXinUser(1, NewStudent(null), slow);
            new DAL().SaveWeiXinUser(1, NewStudent("1"), fast);
            // The unbind link carries the signed-in openid.
            Assert.Contains("UserDel.aspx?opID=" + slow, Body(Site.SignIn(Site.Browser(), slow)));
            Assert.Equal("/Phone/StudentPay/PayFeeList.aspx?oi=" + fast, Location(Site.SignIn(Site.Browser(), fast)));

            // With neither an openid nor a session, the page redirects to the address built from
            // the DomainUrl and a_callBackUrl settings.
            Assert.Equal(Site.Setting("DomainUrl") + Site.Setting("a_callBackUrl"), Location(Site.Browser().GetAsync("/Phone/Default.aspx").Result));
        }

        [Fact]
        public void BindsAddsAndSwitchesStudentsFromTheQrLink()
        {
            string first = NewStudent(null), second = NewStudent(null), openid = NewId("o");
            var browser = Site.Browser();
            // state carries the student number as Base64 of its UTF-8 bytes, escaped because
            // Base64 may contain +, / and =, which a query string would alter.
            Func<string, string> scan = student => Location(browser.GetAsync("/Phone/Default.aspx?openid=" + openid
                + "&state=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(student)))).Result);

            Assert.Equal("/Phone/StudentPay/PayFeeList.aspx?oi=" + openid, scan(first));
            // After the first scan: current student first, list first, type 1.
            Assert.Equal(first + "|" + first + "|1", BoundStudent(openid));
            scan(second);
            // A new student becomes current and is appended to the list, giving first,second.
            Assert.Equal(second + "|" + first + "," + second + "|1", BoundStudent(openid));
            scan(first);
            // Scanning a listed student switches back to it without a duplicate entry in the list.
            Assert.Equal(first + "|" + first + "," + second + "|1", BoundStudent(openid));

            // a head teacher who scans a student's link becomes that student's parent
            string teacher = NewId("o");
            new DAL().SaveWeiXinUser(2, "T01", teacher);
            Assert.Equal("/Phone/StudentPay/PayFeeList.aspx?oi=" + teacher, Location(Site.Browser().GetAsync("/Phone/Default.aspx?openid=" + teacher
                + "&state=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(second)))).Result));
            // The teacher's row becomes type 1, with a list holding only the scanned student; T01
            // is not kept.
            Assert.Equal(second + "|" + second + "|1", BoundStudent(teacher));

            // an unknown registration number binds nothing; with ESignatureUrl empty the alert does not reload the page
            string stranger = NewId("o");
            var unknown = Site.Browser().GetAsync("/Phone/Default.aspx?openid=" + stranger + "&state="
                + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(NewId("X"))))).Result;
            Assert.Contains("<script>alert('学生不存在,请重新进入迎新系统网签！');</script>", Body(unknown));
            // No w_user row was written, so BoundStudent returns null.
            Assert.Null(BoundStudent(stranger));
        }

        [Fact]
        public void UserBindRoutesABoundUserByType()
        {
            // Indexed by user type; slot 0 is a filler so routes[1] to routes[5] match types 1 to
            // 5, e.g. type 3 goes to /Phone/FinanceCount/Default.aspx.
            var routes = new[] { "", "StudentPay/Default", "HeadMasterQuery/Default", "FinanceCount/Default", "FinanceCount/Index", "Leader/Default" };
            for (int type = 1; type <= 5; type++)
            {
                string openid = NewId("o");
                new DAL().SaveWeiXinUser(type, "U" + type, openid);
                Assert.Equal("/Phone/" + routes[type] + ".aspx?oi=" + openid, Location(Site.Browser().GetAsync("/Phone/Bind/UserBind.aspx?opID=" + openid).Result));
                if (type == 1)
                    Assert.Equal("/Phone/Recharge/AddMoney.aspx?oi=" + openid, Location(Site.Browser().GetAsync("/Phone/Bind/UserBind.aspx?p=1&opID=" + openid).Result));
            }
            // Without opID the page goes to the configured callback, as the home page does.
            Assert.Equal(Site.Setting("DomainUrl") + Site.Setting("a_callBackUrl"), Location(Site.Browser().GetAsync("/Phone/Bind/UserBind.aspx").Result));
        }

        [Fact]
        public void MasterPageLetsOnlyTheSessionUserInAndTitlesThePage()
        {
            string name = SchoolName(), openid = NewId("o");
            var browser = Site.Browser();
            Site.SignIn(browser, openid);

            var bind = browser.GetAsync("/Phone/Bind/UserBind.aspx?opID=" + openid).Result;
            Assert.Equal(HttpStatusCode.OK, bind.StatusCode);
            string page = Body(bind);
            // \s* allows whitespace around the title; the school name is used inside the pattern.
            Assert.Matches("<title>\\s*" + name + "\\s*</title>", page);
            Assert.Contains("身份证号", page);
            Assert.Contains("UserAgreement.aspx", page);

            // A session user asking for another openid, and a session-less browser asking for the
            // right one, are both sent back to /phone/default.aspx.
            Assert.Equal("/phone/default.aspx", Location(browser.GetAsync("/Phone/Bind/UserBind.aspx?opID=" + NewId("o")).Result));
            Assert.Equal("/phone/default.aspx", Location(Site.Browser().GetAsync("/Phone/Bind/UserBind.aspx?opID=" + openid).Result));
        }

        [Fact]
        public void UserAgreementNamesTheSchool()
        {
            string name = SchoolName();
            Assert.Contains("<h1>" + name + "用户协议</h1>", Body(Site.Browser().GetAsync("/Phone/Bind/UserAgreement.aspx").Result));
        }

        [Fact]
        public void UnbindsOnlyTheSessionUser()
        {
            string openid = NewId("o");
            new DAL().SaveWeiXinUser(1, NewStudent(null), openid);
            // Adds a query binding as well, so the unbind can be checked to clear w_user_query
            // too.
            new DAL().SaveQueryBind("13800000000", openid);

            var other = Site.Browser();
            Site.SignIn(other, NewId("o"));
            Assert.Equal("/phone/default.aspx", Location(other.GetAsync("/Phone/UserDel.aspx?opID=" + openid).Result));
            // The refused request left the binding in place.
            Assert.NotNull(BoundStudent(openid));

            var browser = Site.Browser();
            Site.SignIn(browser, openid);
            Assert.Contains("alert('解除绑定成功！');window.location.href='../Phone/Default.aspx'", Body(browser.GetAsync("/Phone/UserDel.aspx?opID=" + openid).Result));
            Assert.Null(BoundStudent(openid));
            // count(*) comes back as a boxed long, so the expected value is 0L for Assert.Equal to
            // match.
            Assert.Equal(0L, Site.Scalar("select count(*) from w_user_query where open_id = @p0", openid));
        }
    }
}
