// Stand-in hosts: one answer.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Hosts
{
    public class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json;charset=utf-8";
        public string Body;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Reply Json(object value)
        {
            return new Reply { Body = value as string ?? JsonConvert.SerializeObject(value) };
        }

        public static Reply Text(string text)
        {
            return new Reply { ContentType = "text/plain;charset=utf-8", Body = text };
        }
    }
}
