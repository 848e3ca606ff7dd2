// Stand-in for the GarleLor bank's order query (xzrcu_orderQueryInterface): a GET with the order number in
// MerchantOrigSeqNo; TransStatus 00 is paid, OutTradeNo the bank's serial, TransAmount the amount paid in yuan (as
// the order sends it).
namespace Hosts
{
    public static class GarleLorGateway
    {
        [Route("/garlelor/orderQuery")]
        public static Reply OrderQuery(Call call)
        {
            string order = call.Query["MerchantOrigSeqNo"];
            if (string.IsNullOrEmpty(order) || string.IsNullOrEmpty(call.Query["SubMchId"]))
                return Reply.Json(new { ReturnCode = "FAIL", ReturnMsg = "缺少订单号或商户号" });
            bool paid = Program.IsPaid(order);
            return Reply.Json(new { ReturnCode = "SUCCESS", ReturnMsg = "OK", MerchantOrigSeqNo = order, TransStatus = paid ? "00" : "01", OutTradeNo = paid ? "SN" + order : "",
                TransAmount = paid && Program.PaidFee(order) != "" ? (decimal.Parse(Program.PaidFee(order)) / 100).ToString("0.00") : "" });
        }
    }
}
