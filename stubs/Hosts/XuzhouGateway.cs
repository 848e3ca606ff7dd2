// Stand-in for the Xuzhou rural bank's cashier (xzrcu_interfaceUrl), which the launch page's address opens: checks
// the address's sign (upper-case MD5 of its non-empty fields, sorted as key=value&..., then key=<stubs/keys/
// xuzhou.secret>; ChannelMchid, Brno and Goods are not signed) and shows the order's state.
using System.Linq;

namespace Hosts
{
    public static class XuzhouGateway
    {
        [Route("/xuzhou/cashier")]
        public static Reply Cashier(Call call)
        {
            string text = string.Concat(call.Query.AllKeys
                .Where(k => k != "sign" && k != "ChannelMchid" && k != "Brno" && k != "Goods" && !string.IsNullOrWhiteSpace(call.Query[k]))
                .OrderBy(k => k).Select(k => k + "=" + call.Query[k] + "&"));
            if (Program.Md5(text + "key=" + Program.Key("xuzhou.secret")).ToUpper() != call.Query["sign"])
                return new Reply { Status = 400, ContentType = "text/plain;charset=utf-8", Body = "签名错误" };
            return Hosts.Cashier.Status(call.Query["MerchantSeqNo"]);
        }
    }
}
