// Stand-in for Alibaba fastjson (com.alibaba.fastjson) as the WelraRex SDK uses it: a JSON object read through
// Newtonsoft, dates left as text so that a re-serialised body is the text that was signed.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.alibaba.fastjson
{
    public static class JSON
    {
        public static JSONObject parseObject(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return new JSONObject(JObject.Load(reader));
        }
    }

    public class JSONObject
    {
        public readonly JObject Json;

        public JSONObject(JObject json)
        {
            Json = json;
        }

        /// <summary>A nested object as a JSONObject, a value as its text, a missing key as null.</summary>
        public object get(string key)
        {
            JToken token = Json[key];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return token is JObject o ? new JSONObject(o) : token.Type == JTokenType.Array ? (object)token.ToString(Formatting.None) : (string)token;
        }

        public string getString(string key)
        {
            object value = get(key);
            return value == null ? null : value.ToString();
        }

        public override string ToString()
        {
            return Json.ToString(Formatting.None);
        }
    }
}
