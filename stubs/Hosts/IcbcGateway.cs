// Stand-in for the ICBC open-platform gateway (icbc_interfaceUrl): takes a card pay order as the sdk_cop stand-in
// posts it (form fields sorted as key=value&..., signed by the site: stubs/keys/icbc_merchant.pub) and answers
// {"response_biz_content": text, "sign": the bank's signature of that text (icbc.key)}.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Hosts
{
    public static class IcbcGateway
    {
        [Route("/icbc/qrcode/pay")]
        public static Reply Pay(Call call)
        {
            string signed = string.Join("&", call.Form.AllKeys.Where(k => k != "sign").OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + call.Form[k]));
            object content;
            if (!Rsa.Verify(Program.Key("icbc_merchant.pub"), signed, call.Form["sign"]))
            {
                content = new { return_code = -1, return_msg = "验签失败", msg_id = call.Form["msg_id"] };
            }
            else
            {
                JObject biz = JObject.Parse(call.Form["biz_content"]);
                string order = (string)biz["order_id"];
                content = new { return_code = 0, return_msg = "success", msg_id = call.Form["msg_id"], order_id = order, total_amt = (string)biz["amount"], pay_url = Cashier.Url(order) };
            }
            string text = JsonConvert.SerializeObject(content);
            return Reply.Json(new { response_biz_content = text, sign = Rsa.Sign(Program.Key("icbc.key"), text) });
        }
    }
}
