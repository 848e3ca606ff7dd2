/*
 * Asks the bank about each pending payment order from DAL.GetPayOrderList and hands each answer to
 * OrderApi.Order for reconciliation. How often one order may be asked about is capped by a
 * per-order counter in w_order_pay_query. An error on one order does not stop the loop.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CalbeZo
{
    /// <summary>
    /// 支付订单主动查询：向银行查询未完成的订单，由 OrderApi.Order 核对金额并修改订单
    /// </summary>
    public class YNQueryNotify
    {
        public Tuple<string, string> GetOrderQuery()
        {
            IXNEDORCore.LogResult("开始查询时间:" + DateTime.Now.ToString(), "示例银行支付类");
            string errorcode = "0000";
            string errormsg = "操作成功！";
            DAL dal = new DAL();
            foreach (DataRow dr in dal.GetPayOrderList().Rows)
            {
                string strOrderID = dr["交易流水号"].ToString();
                string strTradeDT = dr["交易日期"].ToString();
                // A blank trade date falls back to the current time. A date that cannot be parsed
                // throws here, outside the try, and so ends the whole run.
                DateTime dtOrder = string.IsNullOrWhiteSpace(strTradeDT) ? DateTime.Now : Convert.ToDateTime(strTradeDT);

                //查询此订单的记录，次数小于上限时询问服务器，订单记录不存在添加记录
                DataSet ds = dal.GetFieldByWhereDs("queryNum", "w_order_pay_query", "orderId", strOrderID);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // A blank SendNumLimit becomes 0, so every order that already has a counter
                    // record is skipped. With a limit of 3, an order at queryNum 3 is skipped and
                    // one at 2 is queried.
                    string strSendNumLimit = string.IsNullOrWhiteSpace(IXNEDORCore.GetValue("SendNumLimit")) ? "0" : IXNEDORCore.GetValue("SendNumLimit");
                    if (Convert.ToInt32(ds.Tables[0].Rows[0]["queryNum"]) >= Convert.ToInt32(strSendNumLimit))
                    {
                        continue;
                    }
                    // The count is saved before the bank is called, so an order whose query throws
                    // still uses up one attempt.
                    dal.SavePayOrderTime(strOrderID, 1);
                }
                else
                {
                    dal.SavePayOrderTime(strOrderID, 2);
                }

                try
                {
                    // The bank gets the full yyyyMMddHHmmss time, while OrderApi also gets the
                    // yyyyMMdd day; both come from the same dtOrder.
                    Dictionary<string, string> OrderValue = new IXNEDORWxPayService().OrderQuery(strOrderID, dtOrder.ToString("yyyyMMddHHmmss"));
                    JObject result = JObject.Parse(new OrderApi.Order().GetOrderQuery(strOrderID, dtOrder.ToString("yyyyMMdd"), dtOrder.ToString("yyyyMMddHHmmss"),
                        OrderValue.ToDictionary(kv => kv.Key, kv => (object)kv.Value), "示例银行支付类"));
                    // Only a reply other than 0000 overwrites errorcode, so a failure stays in the
                    // returned result even when later orders succeed.
                    if (result["returncode"].ToString() != "0000")
                    {
                        errorcode = result["returncode"].ToString();
                        errormsg = result["msg"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    errorcode = "-1";
                    errormsg = ex.Message;
                    IXNEDORCore.LogResult("主动查询支付返回异常ex:" + ex.Message, "示例银行支付类");
                }
            }
            IXNEDORCore.LogResult("结束查询时间:" + DateTime.Now.ToString(), "示例银行支付类");
            return new Tuple<string, string>(errorcode, errormsg);
        }
    }
}
