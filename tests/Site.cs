using System;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Npgsql;

// Tests read back what the stand-in hosts recorded (invoices asked, messages sent): the site is driven by one
// test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The running site, its settings and its database.</summary>
    public static class Site
    {
        public const string Url = "http://127.0.0.1:8080";
        public static readonly string Root = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web"));

        public static string Setting(string key)
        {
            foreach (var add in XDocument.Load(System.IO.Path.Combine(Root, "Web.config")).Descendants("add"))
                if ((string)add.Attribute("key") == key)
                    return (string)add.Attribute("value");
            return null;
        }

        public static readonly string ConnString = Setting("ConnString");

        /// <summary>A browser of its own: cookies kept, redirects not followed.</summary>
        public static HttpClient Browser()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            return new HttpClient(handler) { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(2) };
        }

        /// <summary>Signs the browser in as openid through Phone/Default (SysType 2), as a user would: the page
        /// stores the openid as the session user that the pages check their oi/opID against.</summary>
        public static HttpResponseMessage SignIn(HttpClient browser, string openid)
        {
            var response = browser.GetAsync("/Phone/Default.aspx?openid=" + Uri.EscapeDataString(openid)).Result;
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Found)
                throw new InvalidOperationException("sign-in as " + openid + " gave " + response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
            return response;
        }

        public static int Exec(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConnString))
            using (var cmd = Command(conn, sql, values))
                return cmd.ExecuteNonQuery();
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConnString))
            using (var cmd = Command(conn, sql, values))
                return cmd.ExecuteScalar();
        }

        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] values)
        {
            conn.Open();
            var cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i]);
            return cmd;
        }
    }
}
