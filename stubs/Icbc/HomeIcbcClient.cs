// Stand-in for the ICBC open-platform SDK's client (sdk_cop): signs a request with the app's RSA2 key, posts it as a
// form to the request's service address and checks the gateway's signature on the answer's content.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace sdk_cop
{
    public class HomeIcbcClient
    {
        private readonly string appId, signType, privateKey, icbcPublicKey;

        public HomeIcbcClient(string appId, string signType, string privateKey, string icbcPublicKey)
        {
            this.appId = appId;
            this.signType = signType;
            this.privateKey = privateKey;
            this.icbcPublicKey = icbcPublicKey;
        }

        /// <summary>
        /// Sends the request. The form's fields, sorted by name as key=value&amp;..., are signed into "sign"; the
        /// answer is {"response_biz_content": text, "sign": signature of that text}, and the text is returned.
        /// </summary>
        public string execute<T>(QrcodePayRequestV3 request, string msgId)
        {
            var form = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "app_id", appId }, { "msg_id", msgId }, { "format", "json" }, { "charset", "UTF-8" },
                { "sign_type", signType }, { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "biz_content", JsonConvert.SerializeObject(request.getBizContent()) }
            };
            string sign = Stubs.Rsa.Sign(privateKey, string.Join("&", form.Select(p => p.Key + "=" + p.Value)));
            var values = new NameValueCollection();
            foreach (var p in form)
                values.Add(p.Key, p.Value);
            values.Add("sign", sign);
            string answer;
            using (var web = new WebClient())
                answer = Encoding.UTF8.GetString(web.UploadValues(request.getServiceUrl(), values));
            JObject reply = JObject.Parse(answer);
            string content = (string)reply["response_biz_content"];
            if (!Stubs.Rsa.Verify(icbcPublicKey, content ?? "", (string)reply["sign"]))
                throw new Exception("工行应答验签失败: " + answer);
            return content;
        }
    }
}
