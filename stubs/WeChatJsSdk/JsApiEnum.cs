// Stand-in for WeChatJsSdk.SdkCore's JsApiEnum: the JS-SDK interfaces a page asks for, as flags of a long.
// Only the interface the program names is named here.
using System;

namespace WeChatJsSdk.SdkCore
{
    [Flags]
    public enum JsApiEnum : long
    {
        chooseImage = 1L << 15
    }
}
