// Stand-in for the banks' cashier pages, where a launch page's pay button leads: says whether the order is paid
// (only after a test has marked it with POST /test/paid?order=).
using System;

namespace Hosts
{
    public static class Cashier
    {
        public static string Url(string order)
        {
            return "http://127.0.0.1:8081/cashier?order=" + Uri.EscapeDataString(order ?? "");
        }

        [Route("/cashier")]
        public static Reply Page(Call call)
        {
            return Status(call.Query["order"]);
        }

        public static Reply Status(string order)
        {
            return Reply.Text("订单 " + order + (Program.IsPaid(order) ? " paid" : " unpaid"));
        }
    }
}
