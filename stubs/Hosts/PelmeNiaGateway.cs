// Stand-in for the PelmeNia (天府) pay service: places an order (tf_orderUrl) and gives its transaction id; confirms
// a payment of that id (tf_payUrl) and gives the cashier address. The request's sign is MD5 of its non-empty fields
// but sign/sign_type, sorted as key=value&..., followed by the shared key (stubs/keys/pelmenia.secret); the answer is
// signed the same way, in lower case.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public static class PelmeNiaGateway
    {
        [Route("/pelmenia/order")]
        public static Reply Order(Call call)
        {
            return Answer(call, request => new JObject { ["retCode"] = "0000", ["out_trade_no"] = request["out_trade_no"],
                ["total_fee"] = request["total_fee"], ["transactionId"] = "T" + (string)request["out_trade_no"] });
        }

        [Route("/pelmenia/pay")]
        public static Reply Pay(Call call)
        {
            return Answer(call, request => new JObject { ["retCode"] = "0000", ["transactionId"] = request["transactionId"],
                ["pageUrl"] = Cashier.Url((string)request["transactionId"]) });
        }

        /// <summary>The answer to a well-signed request, signed; else a sign error.</summary>
        private static Reply Answer(Call call, Func<JObject, JObject> answerTo)
        {
            JObject request = call.Json();
            string key = Program.Key("pelmenia.secret");
            if (Program.Md5(SignText(request) + key) != ((string)request["sign"] ?? "").ToLower())
                return Reply.Json(new { retCode = "9999", retmsg = "签名错误" });
            JObject answer = answerTo(request);
            answer["sign"] = Program.Md5(SignText(answer) + key);
            answer["sign_type"] = "MD5";
            return Reply.Json(answer.ToString());
        }

        private static string SignText(JObject fields)
        {
            return string.Join("&", fields.Properties().Where(p => p.Name != "sign" && p.Name != "sign_type" && (string)p.Value != "")
                .OrderBy(p => p.Name).Select(p => p.Name + "=" + (string)p.Value));
        }
    }
}
