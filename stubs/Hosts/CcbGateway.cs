// Stand-in for CCB's aggregate-pay gateway (ccb_interfaceUrl): places an order. Sign_Inf must be the site's
// SHA256withRSA signature (stubs/keys/ccb_merchant.pub) of the other non-empty fields as key=value pairs sorted and
// joined with & (lists as JSON); the answer gives the cashier address, signed the same way with the bank's key
// (ccb.key) over all its fields but Svc_Rsp_St.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Hosts
{
    public static class CcbGateway
    {
        [Route("/ccb/online/direct/gatherPlaceorder")]
        public static Reply PlaceOrder(Call call)
        {
            JObject request = call.Json();
            if (!Rsa.Verify(Program.Key("ccb_merchant.pub"), SignText(request), (string)request["Sign_Inf"]))
                return Reply.Json(new { Svc_Rsp_St = "01", Svc_Rsp_Cd = "SIGN", Rsp_Inf = "验签失败" });
            string order = (string)request["Main_Ordr_No"];
            var answer = new JObject
            {
                ["Main_Ordr_No"] = order,
                ["Py_Trn_No"] = "CCB" + order,
                ["Ordr_Tamt"] = request["Ordr_Tamt"],
                ["Cshdk_Url"] = Cashier.Url(order)
            };
            answer["Sign_Inf"] = Rsa.Sign(Program.Key("ccb.key"), SignText(answer));
            answer["Svc_Rsp_St"] = "00";
            return Reply.Json(answer.ToString(Formatting.None));
        }

        private static string SignText(JObject fields)
        {
            return string.Join("&", fields.Properties()
                .Where(p => p.Name != "Sign_Inf" && p.Name != "Svc_Rsp_St" && p.Value.Type != JTokenType.Null && p.Value.ToString() != "")
                .Select(p => p.Name + "=" + (p.Value is JValue v ? Convert.ToString(v.Value) : p.Value.ToString(Formatting.None)))
                .OrderBy(s => s, StringComparer.Ordinal));
        }
    }
}
