/*
 * Seeds students, staff and w_user bindings straight into the database, signs a browser in as the
 * bound openid, then opens the project-fee and staff pages with that openid as oi. Each test then
 * checks the names and plan values the pages print. Every id comes from NewId, so rows left by
 * earlier runs never match; nothing is deleted afterwards. Header spells out the exact line the
 * student pages print for a student made by NewStudent, so the two must change together. The staff
 * tests bind user types 2 to 5 and also depend on the staff row's FTYPE.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The project-fee pages (Phone/ProjectFee/*) and the staff pages (HeadMasterQuery, FinanceCount,
    /// Leader), each opened by its signed-in user.</summary>
    public class ProjectFeeAndStaffTests
    {
        private static string NewId(string prefix)
        {
            // The prefix plus 16 hex digits of a new Guid, so NewId("S") gives 17 characters
            // starting with S.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        /// <summary>A user of the given type bound to a new openid, and a browser signed in as it.</summary>
        private static HttpClient SignedIn(int userType, string userId, out string openid)
        {
            openid = NewId("o");
            // The binding row exists before the browser signs in, so every page opened afterwards
            // sees it.
            Site.Exec("insert into w_user (user_type, user_id, open_id) values (@p0, @p1, @p2)", userType, userId, openid);
            var browser = Site.Browser();
            Site.SignIn(browser, openid);
            return browser;
        }

        private static string NewStudent()
        {
            string id = NewId("S");
            // Name, sex and class are fixed so that Header can predict the line. FCARDNO, shown as
            // 学号, is 'C' plus the id.
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FCARDNO, FSEX, FCITY) values (@p0, '李四', @p1, '男', '计算机1班')", id, "C" + id);
            return id;
        }

        private static string NewStaff(string name, string type)
        {
            string id = NewId("T");
            // The Leader test relies on FTYPE: a '新建' row names the user and a '停用' row does not.
            Site.Exec("insert into PRP_STUFF_INFO (AUTOID, STUFF_NAME, FTYPE) values (@p0, @p1, @p2)", id, name, type);
            return id;
        }

        private static string Page(HttpClient browser, string path)
        {
            // Any status but 200, a redirect included, fails here. The redirect cases call
            // GetAsync directly.
            var response = browser.GetAsync(path).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Header(string student)
        {
            return "学号 C" + student + " 姓名 李四 性别 男 班级 计算机1班";
        }

        [Fact]
        public void FeeListPagesShowTheStudentOfTheOpenid()
        {
            string student = NewStudent(), openid;
            var browser = SignedIn(1, student, out openid);
            // Each school's FeeList page must print the same student header.
            foreach (string school in new[] { "Zaltatra", "EvroDex", "Cyraro", "FenriMex", "SY" })
                Assert.Contains(Header(student), Page(browser, "/Phone/ProjectFee/" + school + "/FeeList.aspx?oi=" + openid));
        }

        [Fact]
        public void AddFeePagesShowTheStudentAndTheEnrolmentPlan()
        {
            string student = NewStudent(), openid;
            // Two plan rows for one student. The page must pick the 迎新报名 row (标准间, loan 是 3000,
            // deferral 否 0, bedding 是), not the other row's 单间 and 500.
            Site.Exec("insert into SCHOOL_PLAN values (@p0, '其他', '单间', '否', 0, '是', 500, '否'), (@p0, '迎新报名', '标准间', '是', 3000, '否', 0, '是')", student);
            var browser = SignedIn(1, student, out openid);

            string zaltatra = Page(browser, "/Phone/ProjectFee/Zaltatra/AddFee.aspx?oi=" + openid);
            Assert.Contains(Header(student), zaltatra);
            Assert.Contains("住宿类别 标准间", zaltatra);   // the row of 迎新报名, not of the other way of paying
            // Money is shown with two decimals: 3000 becomes 3000.00.
            Assert.Contains("是否助学贷款 是 贷款金额 3000.00", zaltatra);
            Assert.Contains("是否缓交学费 否 缓交金额 0.00", zaltatra);
            // Only Cyraro is checked for the bedding choice.
            Assert.Contains("自愿购买床上用品 是", Page(browser, "/Phone/ProjectFee/Cyraro/AddFee.aspx?oi=" + openid));
            foreach (string school in new[] { "Cyraro", "FenriMex", "SY" })
                Assert.Contains(Header(student), Page(browser, "/Phone/ProjectFee/" + school + "/AddFee.aspx?oi=" + openid));

            // an openid bound to no student goes back to the home page
            string stranger = NewId("o");
            // A separate browser, signed in as an openid that has no w_user row.
            var other = Site.Browser();
            Site.SignIn(other, stranger);
            foreach (string school in new[] { "Zaltatra", "Cyraro", "FenriMex", "SY" })
            {
                var response = other.GetAsync("/Phone/ProjectFee/" + school + "/AddFee.aspx?oi=" + stranger).Result;
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                // An unbound openid goes to the capitalised /Phone/Default.aspx, unlike the
                // lowercase target for a foreign oi below.
                Assert.Equal("/Phone/Default.aspx", response.Headers.Location.OriginalString);
            }
            // another user's oi: back to the sign-in, with nothing of the student in the answer
            var foreign = other.GetAsync("/Phone/ProjectFee/Zaltatra/AddFee.aspx?oi=" + openid).Result;
            // The ?. turns a missing Location header into a failed comparison rather than a null
            // reference.
            Assert.Equal("/phone/default.aspx", foreign.Headers.Location?.OriginalString);
            // The redirect's body is checked too, so the page must not render the student before
            // redirecting.
            Assert.DoesNotContain(Header(student), foreign.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void HeadTeacherSeesNameAttendanceAndBackLinkAndEachStudent()
        {
            string teacher = NewStaff("王老师", "新建"), openid;
            var browser = SignedIn(2, teacher, out openid);
            string home = Page(browser, "/Phone/HeadMasterQuery/Default.aspx?oi=" + openid);
            Assert.Contains("班主任 王老师", home);
            Assert.Contains("<form action=\"DakaList.aspx\"", home);   // IsHeadMasterDaKa 0
            // ul is a hidden field holding the page's own path and query, Base64-encoded. Decoding
            // it must give back this exact address.
            string back = Regex.Match(home, "name=\"ul\" value=\"([^\"]*)\"").Groups[1].Value;
            Assert.Equal("/Phone/HeadMasterQuery/Default.aspx?oi=" + openid, Encoding.UTF8.GetString(Convert.FromBase64String(back)));

            // the student named by zcid, and the teacher handed on
            string student = NewStudent(), query = "?oi=" + openid + "&zcid=" + student + "&teacher=" + Uri.EscapeDataString("王老师");
            // zcid names the student and teacher is passed escaped; both names must appear
            // together.
            Assert.Contains("学生 李四 班主任 王老师", Page(browser, "/Phone/HeadMasterQuery/DakaList.aspx" + query));
            string add = Page(browser, "/Phone/HeadMasterQuery/AddStuDaka.aspx" + query);
            Assert.Contains(Header(student), add);
            Assert.Contains("班主任 王老师", add);

            // without zcid, the student bound to the openid
            string own;
            // A second user bound to the same student as type 1. With no zcid, the pages show that
            // bound student.
            var parent = SignedIn(1, student, out own);
            Assert.Contains("学生 李四", Page(parent, "/Phone/HeadMasterQuery/DakaList.aspx?oi=" + own));
            Assert.Contains(Header(student), Page(parent, "/Phone/HeadMasterQuery/AddStuDaka.aspx?oi=" + own));
        }

        [Fact]
        public void FinanceStaffAndLeadersSeeTheirNames()
        {
            string charge = NewStaff("赵会计", "新建"), openid;
            // Type 3 on Default.aspx: its header shows the staff id as 工号, followed by the name.
            string finance = Page(SignedIn(3, charge, out openid), "/Phone/FinanceCount/Default.aspx?oi=" + openid);
            Assert.Contains("工号 " + charge + " 姓名 赵会计", finance);
            Assert.Contains("name=\"begTime\" value=\"" + DateTime.Now.Year + "-01-01\"", finance);   // Finance_BegTime empty
            Assert.Contains("name=\"endTime\" value=\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\"", finance);

            string accountant = NewStaff("钱出纳", "新建");
            // Types 4 and 5 are checked only for the name.
            Assert.Contains("姓名 钱出纳", Page(SignedIn(4, accountant, out openid), "/Phone/FinanceCount/Index.aspx?oi=" + openid));
            string leader = NewStaff("孙校长", "新建");
            Assert.Contains("姓名 孙校长", Page(SignedIn(5, leader, out openid), "/Phone/Leader/Default.aspx?oi=" + openid));

            // only a current ('新建') staff record names the user
            string gone = NewStaff("周离职", "停用");
            // Same user type and page as the leader above; only FTYPE differs, so the name must be
            // missing.
            Assert.DoesNotContain("周离职", Page(SignedIn(5, gone, out openid), "/Phone/Leader/Default.aspx?oi=" + openid));
        }
    }
}
