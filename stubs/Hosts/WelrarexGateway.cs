// Stand-in for the WelraRex open platform (welrarex_interfaceUrl + "/" + welrarex_method): places an order. The
// message is {"header": {..., signData}, "body": {...}} with signData the site's signature of the body's compact
// JSON (stubs/keys/welrarex_merchant.pub); the answer is shaped the same way, signed with welrarex.key, and its
// body gives the cashier address; an order a test has marked paid is refused with a code and message only.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Hosts
{
    public static class WelrarexGateway
    {
        [Route("/welrarex/pay/order")]
        public static Reply Order(Call call)
        {
            JObject message = call.Json();
            var body = (JObject)message["body"];
            string order = (string)body["orderNumber"];
            JObject answer = Rsa.Verify(Program.Key("welrarex_merchant.pub"), body.ToString(Formatting.None), (string)message["header"]["signData"])
                ? Program.IsPaid(order) ? new JObject { ["respCode"] = "ORDERPAID", ["respMsg"] = "订单已支付" }
                : new JObject { ["respCode"] = "0000000000", ["respMsg"] = "下单成功", ["orderNumber"] = order, ["orderAmt"] = body["orderAmt"], ["cashierPayHtml"] = Cashier.Url(order) }
                : new JObject { ["respCode"] = "SIGN", ["respMsg"] = "验签失败" };
            var reply = new JObject
            {
                ["header"] = new JObject
                {
                    ["requestId"] = message["header"]["requestId"],
                    ["signData"] = Rsa.Sign(Program.Key("welrarex.key"), answer.ToString(Formatting.None))
                },
                ["body"] = answer
            };
            return Reply.Json(reply.ToString(Formatting.None));
        }
    }
}
