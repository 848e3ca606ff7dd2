/*
 * Checks two site-wide behaviours through SysErr.aspx: the purge timer, which removes
 * pre-registered students and keeps others, and safe mode, which redirects queries and forms that
 * look like SQL injection.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    public class SiteTests
    {
        [Fact]
        public void StartsServesAPageAndRunsThePurgeTimer()
        {
            string id = "P" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Two rows: id as a pre-registration (预报名) and id+K as a current student, so the purge
            // must tell them apart.
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FTYPE) values (@p0, '预报名学生', '预报名')", id);
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FTYPE) values (@p0, '新生', '新建')", id + "K");

            var response = Site.Browser().GetAsync("/SysErr.aspx").Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            // TimeSet is one minute: the purge deletes the pre-registration and keeps the other student.
            DateTime until = DateTime.Now.AddMinutes(3);
            // Polls every 2 s for up to 3 minutes and stops early once the row is gone.
            while (Convert.ToInt32(Site.Scalar("select count(*) from TALVEBEX_CUST_STU where FTABLENAME = @p0", id)) > 0 && DateTime.Now < until)
                Thread.Sleep(2000);
            Assert.Equal(0, Convert.ToInt32(Site.Scalar("select count(*) from TALVEBEX_CUST_STU where FTABLENAME = @p0", id)));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar("select count(*) from TALVEBEX_CUST_STU where FTABLENAME = @p0", id + "K")));
        }

        [Fact]
        public void SafeModeSendsInjectionToTheErrorPage()
        {
            var browser = Site.Browser();

            // A quote and 'or' in the query must redirect to the error page itself.
            var query = browser.GetAsync("/SysErr.aspx?id=1'%20or%20'1'='1").Result;
            Assert.Equal(HttpStatusCode.Found, query.StatusCode);
            Assert.EndsWith("/SysErr.aspx", query.Headers.Location.OriginalString);

            var form = browser.PostAsync("/SysErr.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { { "name", "x; drop table w_user" } })).Result;
            Assert.Equal(HttpStatusCode.Found, form.StatusCode);

            // Digits and a URL-encoded Chinese name pass the filter.
            var clean = browser.GetAsync("/SysErr.aspx?id=20240101&name=%E5%BC%A0%E4%B8%89").Result;
            Assert.Equal(HttpStatusCode.OK, clean.StatusCode);
        }
    }
}
