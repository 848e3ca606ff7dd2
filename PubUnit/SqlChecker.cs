/*
 * Tests every query-string and form value of one request against a single pattern, and redirects
 * to the given error page on the first match. Construct it with the current request and response,
 * then call Check.
 */
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;

namespace PubUnit
{
    /// <summary>
    /// 防SQL注入：请求参数含注入字符时转到错误页
    /// </summary>
    public class SqlChecker
    {
        private static readonly Regex Injection = new Regex(@"'|--|;|/\*|\b(exec|execute|insert|select|delete|update|drop|truncate|declare|union|xp_cmdshell)\s", RegexOptions.IgnoreCase);

        private readonly HttpRequest request;
        private readonly HttpResponse response;
        private readonly string errorUrl;

        public SqlChecker(HttpRequest request, HttpResponse response, string errorUrl)
        {
            this.request = request;
            this.response = response;
            this.errorUrl = errorUrl;
        }

        public void Check()
        {
            if (HasInjection(request.QueryString) || HasInjection(request.Form))
            {
                // Response.Redirect with only a URL also ends the response, so the page's code
                // after Check does not run for a matched request.
                response.Redirect(errorUrl);
            }
        }

        private static bool HasInjection(NameValueCollection values)
        {
            foreach (string key in values)
            {
                // A null value, as for a query key given without =, is tested as an empty string.
                if (Injection.IsMatch(values[key] ?? ""))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
