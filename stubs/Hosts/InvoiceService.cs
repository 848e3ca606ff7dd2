// Stand-in for the e-invoice service (interfaceUrl + /WJJTYS/InvoiceBill): issues a bill number for a receipt.
// GET /test/invoice/asked lists the receipt ids it was asked to invoice.
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public static class InvoiceService
    {
        private static readonly ConcurrentQueue<int> Asked = new ConcurrentQueue<int>();

        [Route("/WJJTYS/InvoiceBill")]
        public static Reply InvoiceBill(Call call)
        {
            JObject request = JObject.Parse(call.Body);
            int id = (int)request["m_id"];
            Asked.Enqueue(id);
            if (string.IsNullOrEmpty((string)request["m_appKey"]) || id <= 0)
                return Reply.Json(new { code = 1, msg = "单据不存在", data = (object)null });
            return Reply.Json(new { code = 0, msg = "开票成功", data = new { pBillNo = "FP" + id.ToString("D8"), pBillCode = "044001" + (id % 1000).ToString("D3") } });
        }

        [Route("/test/invoice/asked")]
        public static Reply AskedBills(Call call)
        {
            return Reply.Json(new JArray(Asked.ToArray()).ToString());
        }
    }
}
