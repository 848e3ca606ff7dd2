/*
 * Polls the bank for each payment order from DAL.GetPayOrderList and settles the ones the bank
 * reports as paid. For each order it keeps a query counter in w_order_pay_query and stops querying
 * once SendNumLimit is reached. When TransStatus is 00 and the amount matches the stored price, it
 * calls SuccReturn_repair; if that returns 1 and electronic billing is on, it also requests an
 * invoice and stores the bill numbers. Failures are logged, and the returned (code, message) pair
 * reports the last failure seen.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;

namespace GarleLor
{
    public class QueryNotify
    {
        public Tuple<string, string> GetOrderQuery()
        {
            PELTABEXCore.LogResult("开始查询时间:" + DateTime.Now.ToString(), "示例银行支付类");
            // Start at success; any failing order overwrites these and later successes never reset
            // them. So the result is 0000 only if no order failed.
            string errorcode = "0000";
            string errormsg = "操作成功！";
            DAL dal = new DAL();
            // Loaded outside the try, so a database error here goes to the caller instead of being
            // turned into an error code.
            DataTable dt = dal.GetPayOrderList();
            int iCount = dt.Rows.Count;
            // The outer catch handles errors in the counter logic below, such as a non-numeric
            // queryNum. It ends the loop, so the remaining orders are skipped in this run.
            try
            {
                for (int i = 0; i < iCount; i++)
                {
                    DataRow dr = dt.Rows[i];
                    string strOrderID = dr["交易流水号"].ToString();
                    string strTradeDT = dr["交易日期"].ToString();
                    // A blank trade date falls back to today, so such an order is queried under
                    // the current date as MerchantOrigDate.
                    string strOrderTime = string.IsNullOrWhiteSpace(strTradeDT) ? DateTime.Now.ToString("yyyyMMdd") : Convert.ToDateTime(strTradeDT).ToString("yyyyMMdd");

                    PELTABEXCore.LogResult("主动查询支付strOrderID:" + strOrderID + "，strOrderTime:" + strOrderTime, "示例银行支付类");

                    //查询此订单的记录，次数小于上限时询问服务器，订单记录不存在添加记录
                    bool bIsQueryConnect = false;
                    // The counter lookup uses a fresh DAL instance, while counter saves go through
                    // dal.
                    DataSet ds = new DAL().GetFieldByWhereDs("queryNum", "w_order_pay_query", "orderId", strOrderID);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        int iqueryNum = Convert.ToInt32(ds.Tables[0].Rows[0]["queryNum"].ToString());
                        // A blank SendNumLimit counts as 0, so an order that already has a counter
                        // row is never queried again.
                        string strSendNumLimit = string.IsNullOrWhiteSpace(PELTABEXCore.GetValue("SendNumLimit")) ? "0" : PELTABEXCore.GetValue("SendNumLimit");
                        //发送次数小于上限就发送
                        if (iqueryNum < Convert.ToInt32(strSendNumLimit))
                        {
                            // With limit 3, counts 0, 1 and 2 query the bank and update the
                            // counter with mode 1, while a count of 3 skips this order with no
                            // error set.
                            dal.SavePayOrderTime(strOrderID, 1);
                            bIsQueryConnect = true;
                        }
                        else
                        {
                            bIsQueryConnect = false;
                        }
                    }
                    else
                    {
                        // No counter row yet: mode 2 is saved and the order is always queried on
                        // this first pass.
                        dal.SavePayOrderTime(strOrderID, 2);
                        bIsQueryConnect = true;
                    }

                    // A skipped order leaves errorcode untouched, so reaching the limit is not
                    // reported as a failure.
                    if (bIsQueryConnect)
                    {  
                        try
                        {
                            PELTABEXWxPayService wxPay = new PELTABEXWxPayService();
                            // OrderQuery throws on a non-SUCCESS reply, which lands in the inner
                            // catch, so the loop moves on to the next order.
                            Dictionary<string, string> OrderValue = wxPay.OrderQuery(strOrderID, strOrderTime);

                            if (OrderValue.Count > 0)
                            {
                                string code = string.Empty;
                                string transaction_id = string.Empty;
                                string transaction_no = string.Empty;
                                string total_fee = string.Empty;
                                // TransAmount is not checked here; if it is absent, total_fee
                                // stays null and decimal.Parse below throws into the inner catch.
                                if (OrderValue.ContainsKey("TransStatus") && OrderValue.ContainsKey("MerchantOrigSeqNo") && OrderValue.ContainsKey("OutTradeNo"))
                                {
                                    OrderValue.TryGetValue("TransStatus", out code);
                                    OrderValue.TryGetValue("MerchantOrigSeqNo", out transaction_id);
                                    OrderValue.TryGetValue("OutTradeNo", out transaction_no);
                                    OrderValue.TryGetValue("TransAmount", out total_fee);//元，与下单金额同
                                    // Only status 00 is settled; any other status is logged as a
                                    // failed payment.
                                    if (code == "00")
                                    {
                                        //数据库的原价
                                        string strOldPrice = new DAL().GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", transaction_id);
                                        PELTABEXCore.LogResult("主动查询支付成功返回记录：订单号strTxnOrderId:" + transaction_id + ",交易单号strRespTxnSsn:" + transaction_no + ",金额strSettleAmt:" + total_fee, "示例银行支付类");
                                        // A blank price means the order was not found in
                                        // SCHOOL_SKFREE, so nothing is settled.
                                        if (string.IsNullOrWhiteSpace(strOldPrice))
                                        {
                                            PELTABEXCore.LogResult("主动查询支付strTxnOrderId:" + transaction_id + "不存在strActual_Fee:" + strOldPrice, "示例银行支付类");
                                            errorcode = "9999";
                                            errormsg = "操作失败！";
                                        }
                                        else
                                        {
                                            // Both amounts are in yuan, scaled to fen and rounded
                                            // with decimal.Round's default banker's rounding.
                                            // 12.30 becomes 1230; 12.345 gives 1234.5, which
                                            // rounds to 1234.
                                            decimal dOldPrice = (decimal.Parse(strOldPrice)) * 100;
                                            dOldPrice = decimal.Round(dOldPrice, 0);

                                            // The amounts are compared as rounded whole-fen
                                            // strings, so 12.3 and 12.30 both give 1230 and match.
                                            if (dOldPrice.ToString() == decimal.Round(decimal.Parse(total_fee) * 100, 0).ToString())
                                            {
                                                // Item1 == 1 is treated as success; Item2 is used as
                                                // the order id when the invoice is requested.
                                                Tuple<int, int> tSuccess = new DAL().SuccReturn_repair(transaction_id, transaction_no);
                                                PELTABEXCore.LogResult("主动查询支付TRADE_FINISHED执行用户支付trade_no:" + transaction_no + ",out_trade_no:" + transaction_id + ",message:" + tSuccess.Item1.ToString() + ",billid:" + tSuccess.Item2.ToString(), "示例银行支付类");
                                                if (tSuccess.Item1 != 1)
                                                {
                                                    errorcode = "9999";
                                                    errormsg = "操作失败！";
                                                    PELTABEXCore.LogResult("主动查询支付TRADE_FINISHED:付款成功，修改" + transaction_id + "订单未成功，错误代码为：" + tSuccess.Item1.ToString() + "请联系管理员！", "示例银行支付类");
                                                    // When marking the order paid fails, the bank's
                                                    // trade number is still saved through SaveOrder, as
                                                    // long as one was returned, and the result is
                                                    // logged.
                                                    if (!string.IsNullOrWhiteSpace(transaction_no))
                                                    {
                                                        int iSaveResult = new DAL().SaveOrder(transaction_id, transaction_no, total_fee);
                                                        if (iSaveResult > 0)
                                                        {
                                                            PELTABEXCore.LogResult("主动查询支付日志，写入成功:" + iSaveResult.ToString(), "示例银行支付类");
                                                        }
                                                        else
                                                        {
                                                            PELTABEXCore.LogResult("主动查询支付日志，写入失败:" + iSaveResult.ToString(), "示例银行支付类");
                                                        }
                                                    }
                                                }

                                                //如果开票开启
                                                if (ConfigHelper.GetValue("IsUseElectronicBill") == "0" && tSuccess.Item1 == 1)
                                                {
                                                    // These settings are read through ConfigHelper, not
                                                    // PELTABEXCore.GetValue, and billing runs only when
                                                    // IsUseElectronicBill equals 0 and the payment was
                                                    // recorded.
                                                    string strUrl = ConfigHelper.GetValue("interfaceUrl") + "/WJJTYS/InvoiceBill";
                                                    string strAppKey = ConfigHelper.GetValue("appKey");
                                                    int iOrderId = tSuccess.Item2;

                                                    // The post body is built from the app key and the
                                                    // order id from SuccReturn_repair.
                                                    string strPostData = UtilHelper.ToJson(UtilHelper.GetPostData(strAppKey, iOrderId));
                                                    JObject jsonVal = JObject.Parse(UtilHelper.GetPostStr(strUrl, strPostData));
                                                    PELTABEXCore.LogResult("主动查询支付返回报文：" + jsonVal.ToString(), "示例银行支付类");
                                                    // A reply without code or msg makes this step throw
                                                    // into the inner catch, with errorcode -1.
                                                    int iBillCode = Convert.ToInt32(jsonVal["code"]);
                                                    string strMsg = jsonVal["msg"].ToString();
                                                    if (iBillCode == 0)
                                                    {
                                                        // The stored bill code joins pBillNo and pBillCode
                                                        // with a comma, for example A1,B2.
                                                        string strBillCode = jsonVal["data"]["pBillNo"].ToString() + "," + jsonVal["data"]["pBillCode"].ToString();
                                                        PELTABEXCore.LogResult("主动查询支付strBillCode:" + strBillCode, "示例银行支付类");
                                                        //billstatus0.未开票，1.已开票
                                                        Tuple<int, string> billresult = new DAL().UpdateBillSuccReturn(tSuccess.Item2.ToString(), strBillCode);
                                                        // The result of UpdateBillSuccReturn is only logged
                                                        // and does not change errorcode.
                                                        PELTABEXCore.LogResult("主动查询支付开票成功响应状态:" + billresult.Item1.ToString() + ",相应消息:" + billresult.Item2.ToString(), "示例银行支付类");
                                                    }
                                                    else
                                                    {
                                                        errorcode = "9999";
                                                        errormsg = "操作失败！";
                                                        PELTABEXCore.LogResult("主动查询支付：" + strMsg, "示例银行支付类");
                                                    }
                                                }
                                                // Logged whether or not an invoice was requested, as
                                                // a closing record for this order.
                                                PELTABEXCore.LogResult("主动查询支付TRADE_FINISHED执行用户支付message:" + tSuccess.Item1.ToString() + ",billid:" + tSuccess.Item2.ToString(), "示例银行支付类");
                                            }
                                            else
                                            {
                                                errorcode = "9999";
                                                errormsg = "操作失败！";
                                                PELTABEXCore.LogResult("主动查询支付金额不对", "示例银行支付类");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        errorcode = "9999";
                                        errormsg = "操作失败！";
                                        PELTABEXCore.LogResult("主动查询支付失败", "示例银行支付类");
                                    }
                                }
                                else
                                {
                                    // All three keys must be present, or the reply is rejected
                                    // before any status check.
                                    errorcode = "9999";
                                    errormsg = "参数不存在！";
                                    PELTABEXCore.LogResult("主动查询支付参数result_code--terminal_trace--channel_trade_no--total_fee字段不存在", "示例银行支付类");
                                }
                            }
                            else
                            {
                                // An empty but successful reply is reported as order not found.
                                errorcode = "9999";
                                errormsg = "订单不存在！";
                                PELTABEXCore.LogResult("主动查询支付订单不存在", "示例银行支付类");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors for one order are recorded here, and the loop goes on with
                            // the next row.
                            errorcode = "-1";
                            errormsg = ex.Message;
                            PELTABEXCore.LogResult("主动查询支付返回异常ex:" + ex.Message, "示例银行支付类");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions in the per-order counter steps land here and end the whole run early.
                errorcode = "-1";
                errormsg = ex.Message;
                PELTABEXCore.LogResult("主动查询调用中异常:" + ex.Message, "示例银行支付类");
            }
            PELTABEXCore.LogResult("结束查询时间:" + DateTime.Now.ToString(), "示例银行支付类");
            // The caller receives the last recorded code and message, not a per-order list.
            return new Tuple<string, string>(errorcode, errormsg);
        }

    }
}
