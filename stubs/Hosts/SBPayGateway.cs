// Stand-in for the SBPay (扫呗) gateway (sb_payInterfaceUrl): places a WeChat JSAPI order (/pay/100/jspay). key_sign
// must be the upper-case MD5 of the first eight fields with a value, as key=value&... in the order sent, followed by
// access_token=<stubs/keys/sbpay.secret>; the answer carries the JSAPI parameters, its key_sign the lower-case MD5 of
// its own signed fields joined the same way with no key.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public static class SBPayGateway
    {
        [Route("/sbpay/pay/100/jspay")]
        public static Reply JsPay(Call call)
        {
            JObject request = call.Json();
            string signed = Joined(request.Properties().Take(8)) + "&access_token=" + Program.Key("sbpay.secret");
            if (Program.Md5(signed).ToUpper() != (string)request["key_sign"])
                return Reply.Json(new { return_code = "02", return_msg = "签名错误", retmsg = "签名错误" });
            string order = (string)request["terminal_trace"];
            var answer = new JObject
            {
                ["return_code"] = "01", ["return_msg"] = "success", ["result_code"] = "01", ["pay_type"] = request["pay_type"],
                ["merchant_no"] = request["merchant_no"], ["terminal_id"] = request["terminal_id"], ["terminal_trace"] = order,
                ["terminal_time"] = request["terminal_time"], ["total_fee"] = request["total_fee"], ["out_trade_no"] = "SB" + order
            };
            answer["key_sign"] = Program.Md5(Joined(answer.Properties()));
            string timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), nonce = Guid.NewGuid().ToString("N"), package = "prepay_id=SB" + order;
            answer["appId"] = "wx" + request["merchant_no"];
            answer["timeStamp"] = timeStamp;
            answer["nonceStr"] = nonce;
            answer["package_str"] = package;
            answer["signType"] = "MD5";
            answer["paySign"] = Program.Md5("timeStamp=" + timeStamp + "&nonceStr=" + nonce + "&package=" + package + "&key=" + Program.Key("sbpay.secret")).ToUpper();
            return Reply.Json(answer.ToString());
        }

        private static string Joined(System.Collections.Generic.IEnumerable<JProperty> fields)
        {
            return string.Join("&", fields.Where(p => !string.IsNullOrWhiteSpace((string)p.Value)).Select(p => p.Name + "=" + (string)p.Value));
        }
    }
}
