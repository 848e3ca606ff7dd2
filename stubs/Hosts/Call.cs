// Stand-in hosts: one request as a service sees it.
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class Call
    {
        public readonly HttpListenerRequest Request;
        public readonly string Body;
        public readonly NameValueCollection Query;
        /// <summary>The body's fields when it is a form post, else empty.</summary>
        public readonly NameValueCollection Form;

        public Call(HttpListenerRequest request)
        {
            Request = request;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                Body = reader.ReadToEnd();
            Query = HttpUtility.ParseQueryString(request.Url.Query, Encoding.UTF8);
            Form = (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded")
                ? HttpUtility.ParseQueryString(Body, Encoding.UTF8)
                : new NameValueCollection();
        }

        /// <summary>The body as a JSON object, dates left as text (so that it re-serialises to what was signed).</summary>
        public JObject Json()
        {
            using (var reader = new JsonTextReader(new StringReader(Body)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }
    }
}
