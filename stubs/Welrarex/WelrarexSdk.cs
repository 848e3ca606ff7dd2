// Stand-in for the WelraRex open-platform SDK (com.welrarex.opensdk): a message is {"header": {appId, requestId,
// requestTime, version, signData}, "body": the business JSON}, signData being the app's SHA256withRSA signature of
// the body's compact JSON. It is posted through the SDK's own HttpUtil (com/) to domainName/method, and the
// platform's answer and callbacks carry the platform's signature the same way. Bodies travel in clear: of the
// four keys only the two signing ones are used.
using System;
using com.alibaba.fastjson;
using com.welrarex.opensdk.exception;
using com.welrarex.opensdk.util;
using Newtonsoft.Json.Linq;

namespace com.welrarex.opensdk
{
    public class WelrarexSdk
    {
        private readonly string appId, openVerifyPubKey, appSignPriKey;
        private string domainName;

        private WelrarexSdk(string appId, string openVerifyPubKey, string appSignPriKey)
        {
            this.appId = appId;
            this.openVerifyPubKey = openVerifyPubKey;
            this.appSignPriKey = appSignPriKey;
        }

        public static WelrarexSdk getInstance(string appId, string appSecret, string openEncryptPubKey, string appDecryptPriKey, string openVerifyPubKey, string appSignPriKey)
        {
            return new WelrarexSdk(appId, openVerifyPubKey, appSignPriKey);
        }

        public void setDomainName(string domainName)
        {
            this.domainName = domainName.TrimEnd('/');
        }

        public WelrarexResponse call(string method, WelrarexRequest request, string version)
        {
            string body = JSON.parseObject(request.Body).ToString();
            var message = new JObject
            {
                ["header"] = new JObject
                {
                    ["appId"] = appId,
                    ["requestId"] = Guid.NewGuid().ToString("N"),
                    ["requestTime"] = DateTime.Now.ToString("yyyyMMddHHmmssfff"),
                    ["version"] = version,
                    ["signData"] = Stubs.Rsa.Sign(appSignPriKey, body)
                },
                ["body"] = JSON.parseObject(body).Json
            };
            string url = domainName + "/" + method;
            string answer = HttpUtil.doPostSSL(url, message.ToString(Newtonsoft.Json.Formatting.None));
            if (answer == null)
                throw new WelrarexApiException("HTTP", "平台未正常应答:" + url);
            return new WelrarexResponse(answer, CheckedBody(answer));
        }

        /// <summary>The body of a callback from the platform, once its signature checks out.</summary>
        public string getCallBackJson(string callBackData)
        {
            return CheckedBody(callBackData).ToString();
        }

        private JSONObject CheckedBody(string message)
        {
            JSONObject json = JSON.parseObject(message);
            var header = (JSONObject)json.get("header");
            var body = (JSONObject)json.get("body");
            if (header == null || body == null || !Stubs.Rsa.Verify(openVerifyPubKey, body.ToString(), header.getString("signData")))
                throw new WelrarexApiException("SIGN", "平台报文验签失败");
            return body;
        }
    }
}
