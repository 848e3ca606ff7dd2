// Stand-in for the Alipay page-pay gateway (zfb_gateway), which the launch page's form opens: checks the form's
// sign (MD5 of its non-empty fields but sign/sign_type, sorted by name as key=value&..., followed by the partner
// key in stubs/keys/alipay.secret) and shows the order's state.
using System;
using System.Linq;

namespace Hosts
{
    public static class AlipayGateway
    {
        [Route("/alipay/gateway.do")]
        public static Reply Gateway(Call call)
        {
            var fields = call.Request.HttpMethod == "POST" ? call.Form : call.Query;
            string text = string.Join("&", fields.AllKeys.Where(k => k != "sign" && k != "sign_type" && !string.IsNullOrEmpty(fields[k]))
                .OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + fields[k]));
            if (Program.Md5(text + Program.Key("alipay.secret")) != fields["sign"])
                return new Reply { Status = 400, ContentType = "text/plain;charset=utf-8", Body = "ILLEGAL_SIGN" };
            return Cashier.Status(fields["out_trade_no"]);
        }
    }
}
