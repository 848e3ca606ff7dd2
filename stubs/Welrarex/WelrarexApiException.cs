// Stand-in for the WelraRex open-platform SDK (com.welrarex.opensdk): its error, with the SDK's error code.
namespace com.welrarex.opensdk.exception
{
    public class WelrarexApiException : java.lang.Exception
    {
        public WelrarexApiException(string errorCode, string errorMsg) : base(errorCode + ":" + errorMsg)
        {
        }
    }
}
