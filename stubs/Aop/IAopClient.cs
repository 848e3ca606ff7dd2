// Stand-in for the Alipay OpenAPI SDK's client interface: the one call the life-account sign-in makes.
using Aop.Api.Request;
using Aop.Api.Response;

namespace Aop.Api
{
    public interface IAopClient
    {
        AlipaySystemOauthTokenResponse Execute(AlipaySystemOauthTokenRequest request);
    }
}
