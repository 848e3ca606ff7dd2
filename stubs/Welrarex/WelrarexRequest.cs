// Stand-in for the WelraRex open-platform SDK (com.welrarex.opensdk): a request's business body, as JSON text.
namespace com.welrarex.opensdk
{
    public class WelrarexRequest
    {
        public readonly string Body;

        public WelrarexRequest(string body)
        {
            Body = body;
        }
    }
}
