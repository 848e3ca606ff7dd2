// Stand-in for the Alipay OpenAPI SDK's token request (alipay.system.oauth.token).
namespace Aop.Api.Request
{
    public class AlipaySystemOauthTokenRequest
    {
        public string GrantType { get; set; }
        public string Code { get; set; }
    }
}
