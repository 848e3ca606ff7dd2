// Stand-in for the Alipay OpenAPI SDK's token response: the answer's JSON text.
namespace Aop.Api.Response
{
    public class AlipaySystemOauthTokenResponse
    {
        public string Body { get; set; }
    }
}
