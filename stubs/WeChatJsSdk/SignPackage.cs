// Stand-in for WeChatJsSdk.SdkCore's SignPackage: the fields of wx.config.
namespace WeChatJsSdk.SdkCore
{
    public class SignPackage
    {
        public bool debug { get; set; }
        public string appId { get; set; }
        public long timestamp { get; set; }
        public string nonceStr { get; set; }
        public string signature { get; set; }
        public string[] jsApiList { get; set; }
    }
}
