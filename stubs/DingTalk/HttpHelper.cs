// Stand-in for the DingTalk SDK's HTTP helper: plain HTTP through HttpWebRequest.
using System.IO;
using System.Net;
using System.Text;

namespace DingTalk.Sdk
{
    public static class HttpHelper
    {
        public static string Get(string url)
        {
            return Read((HttpWebRequest)WebRequest.Create(url));
        }

        public static string Post(string url, string json)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(json);
            using (Stream s = request.GetRequestStream())
                s.Write(body, 0, body.Length);
            return Read(request);
        }

        private static string Read(HttpWebRequest request)
        {
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
