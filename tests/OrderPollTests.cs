/*
 * Checks the site's background poll of a payment gateway. The test seeds three orders and tells
 * the local test host which of them are paid, then waits for the poll to run and reads back each
 * order's state and query count. The wait ends once the unpaid order has a count of at least 2, by
 * which time the first poll has finished with all three orders.
 */
using System;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Tests
{
    public class OrderPollTests
    {
        /// <summary>
        /// A separate client for the local test host, used only to mark orders paid at the gateway.
        /// </summary>
        private static readonly HttpClient Host = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8081") };

        private static string NewOrder()
        {
            return "Q" + Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        private static void AddOrder(string order)
        {
            Site.Exec("insert into SCHOOL_SKFREE (MARKETBH, ITEMBH, ITEMMC, FDEBITTOTAL) values (@p0, 'S9001', '张三', 12.30)", order);
        }

        private static int QueryNum(string order)
        {
            // The highest count among the order's query rows, or 0 when there are none.
            return Convert.ToInt32(Site.Scalar("select coalesce(max(queryNum), 0) from w_order_pay_query where orderId = @p0", order));
        }

        private static object Checker(string order)
        {
            return Site.Scalar("select FCHECKERID from SCHOOL_SKFREE where MARKETBH = @p0", order);
        }

        [Fact]
        public void TimerMarksPaidOrdersAndStopsAskingPastTheLimit()
        {
            // PayQueryTypeSet 2: the CalbeZo gateway, asked every PayQueryTimeSet seconds
            int limit = int.Parse(Site.Setting("SendNumLimit"));
            string paid = NewOrder(), unpaid = NewOrder(), limited = NewOrder();
            // fee=1230 is in hundredths, matching the 12.30 FDEBITTOTAL that AddOrder gives each
            // order.
            Host.PostAsync("/test/paid?order=" + paid + "&fee=1230", null).Result.EnsureSuccessStatusCode();
            Host.PostAsync("/test/paid?order=" + limited + "&fee=1230", null).Result.EnsureSuccessStatusCode();
            // Seeded already at SendNumLimit, so the poll must not ask about it even though the
            // gateway has it paid; it stays waiting with its count unchanged.
            Site.Exec("insert into w_order_pay_query (orderId, createTime, queryNum) values (@p0, localtimestamp, @p1)", limited, limit);
            AddOrder(limited);
            AddOrder(paid);
            AddOrder(unpaid);

            // Two polls have seen the unpaid order: the first has finished with all three.
            DateTime until = DateTime.Now.AddSeconds(90);
            // Checks once a second, for at most 90 seconds.
            while (QueryNum(unpaid) < 2 && DateTime.Now < until)
                Thread.Sleep(1000);

            Assert.True(QueryNum(unpaid) >= 2);
            Assert.Equal("待支付", Checker(unpaid));
            Assert.Equal(DBNull.Value, Checker(paid));
            Assert.Equal("SN" + paid, Site.Scalar("select REZF_LSH from SCHOOL_SKFREE where MARKETBH = @p0", paid));
            Assert.StartsWith("FP", (string)Site.Scalar("select FPIAOHAO from SCHOOL_SKFREE where MARKETBH = @p0", paid));
            // The paid order is asked about once and then no longer polled.
            Assert.Equal(1, QueryNum(paid));
            Assert.Equal("待支付", Checker(limited));
            Assert.Equal(limit, QueryNum(limited));
        }
    }
}
