// Stand-in for the Alipay OpenAPI SDK's client: posts the call's public and business parameters as a form to
// the gateway address it is given and hands back the answer's text. The stand-in does not sign the request
// nor check the answer's signature.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Aop.Api.Request;
using Aop.Api.Response;

namespace Aop.Api
{
    public class DefaultAopClient : IAopClient
    {
        private readonly string serverUrl, appId, format, version, signType, charset;

        public DefaultAopClient(string serverUrl, string appId, string privateKey, string format, string version,
            string signType, string alipayPublicKey, string charset, bool keyFromFile)
        {
            this.serverUrl = serverUrl;
            this.appId = appId;
            this.format = format;
            this.version = version;
            this.signType = signType;
            this.charset = charset;
        }

        public AlipaySystemOauthTokenResponse Execute(AlipaySystemOauthTokenRequest request)
        {
            var form = new NameValueCollection
            {
                { "app_id", appId }, { "method", "alipay.system.oauth.token" }, { "format", format },
                { "charset", charset }, { "sign_type", signType }, { "version", version },
                { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "grant_type", request.GrantType }, { "code", request.Code }
            };
            using (var client = new WebClient())
            {
                byte[] answer = client.UploadValues(serverUrl, form);
                return new AlipaySystemOauthTokenResponse { Body = Encoding.GetEncoding(charset).GetString(answer) };
            }
        }
    }
}
