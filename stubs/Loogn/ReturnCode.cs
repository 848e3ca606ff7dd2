// Stand-in for the Loogn WeChat SDK's error answer: WeChat's errcode and errmsg.
namespace Loogn.WeiXinSDK
{
    public class ReturnCode
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }
    }
}
