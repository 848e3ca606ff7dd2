// Stand-in for the WelraRex open-platform SDK (com.welrarex.opensdk): the platform's answer, its text and its body.
using com.alibaba.fastjson;

namespace com.welrarex.opensdk
{
    public class WelrarexResponse
    {
        private readonly string text;
        private readonly JSONObject body;

        public WelrarexResponse(string text, JSONObject body)
        {
            this.text = text;
            this.body = body;
        }

        public JSONObject getBody()
        {
            return body;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
