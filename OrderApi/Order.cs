/*
 * Checks payment-gateway results against the stored order fee and returns the outcome as JSON.
 * GetNotify and GetOrderQuery both read FDEBITTOTAL from SCHOOL_SKFREE by MARKETBH and turn the
 * yuan value into whole cents. When the amounts match, they call a DAL success routine, may then
 * request an electronic invoice, and store the returned bill code. GetOrderRefund checks a refund
 * amount against the fee of an order that is already paid. Each method creates its own DAL and
 * logs through OrderCore, passing strLogName as the type field of each log line rather than as a
 * folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace OrderApi
{
   /// <summary>
   /// Holds no fields, and each method creates its own DAL, so calls share no state through this
   /// class.
   /// </summary>
   public  class Order
    {
        /// <summary>
        /// 异步返回
        /// </summary>
        /// <param name="strTxnOrderId">订单号</param>
        /// <param name="strRespTxnSsn">交易流水号</param>
        /// <param name="dTxnamt">金额</param>
        /// <param name="strLogName">日志文件夹名</param>
        public void GetNotify(string strTxnOrderId,
            string  strRespTxnSsn, decimal dTxnamt,
            string strLogName)
        {
            // The reported amount becomes whole cents with banker's rounding: 12.345 becomes
            // 1234.5, then 1234, and 12.30 becomes "1230". Rounding to zero places also drops the
            // decimal scale, so the text comparison with the stored fee below sees plain integers.
            string strReMoney=decimal.Round(dTxnamt * 100, 0).ToString();
            OrderCore.LogResult("返回金额核对用strReMoney:" + strReMoney, strLogName);
            // This unconverted yuan text is the amount SaveOrder receives in the status-failure
            // branch below.
            string strSettleAmt = dTxnamt.ToString();
            DAL dal = new DAL();

            // An empty result means no order matches this number. The decimal.Parse on the next
            // line runs before the try block, so a non-numeric stored fee throws out of GetNotify.
            string strActual_Fee = dal.GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", strTxnOrderId);
            string strActualMoney = string.IsNullOrWhiteSpace(strActual_Fee) ? string.Empty : decimal.Round(decimal.Parse(strActual_Fee) * 100, 0).ToString();
            OrderCore.LogResult("直接取数据库金额核对用strActualMoney:" + strActualMoney, strLogName);
            OrderCore.LogResult("异步通知订单支付成功返回记录：订单号strTxnOrderId:" + strTxnOrderId + ",交易单号strRespTxnSsn:" + strRespTxnSsn + ",金额strSettleAmt:" + strSettleAmt, strLogName);

            // An unknown order stops here after logging. Nothing is written, and because the
            // method is void the caller gets no signal.
            if (string.IsNullOrWhiteSpace(strActual_Fee))
            {
                OrderCore.LogResult("异步通知订单strTxnOrderId:" + strTxnOrderId + "不存在strActual_Fee:" + strActual_Fee, strLogName); return;
            }
         
            // Both sides are cent strings, so dTxnamt 12.30 and a stored 12.3 both give "1230" and
            // match. A difference of even one cent goes to the mismatch branch.
            if (strReMoney.Equals(strActualMoney))
            {
                // After the amount match, a failure in the DAL call, the invoice HTTP request or
                // its JSON parsing is only logged. None of these escapes the notify handler.
                try
                {
                    
                    // Item1 is treated as the status, with 1 meaning success. Item2 is the id sent
                    // to the invoice service. Item3 and Item4 are not read here.
                    Tuple<int,int,string,string> tuple = dal.SuccReturn(strTxnOrderId, strRespTxnSsn);
                    OrderCore.LogResult("TRADE_FINISHED执行用户支付trade_no:" + strRespTxnSsn + ",out_trade_no:" + strTxnOrderId + ",message:" + tuple.Item1.ToString() + ",billid:" + tuple.Item2.ToString(), strLogName);
                    // A status other than 1 records the raw payment through SaveOrder, but only
                    // when a transaction serial is present. A return value above zero is logged as
                    // written.
                    if (tuple.Item1 != 1)
                    {
                        OrderCore.LogResult("TRADE_FINISHED:付款成功，修改" + strTxnOrderId + "订单未成功，错误代码为：" + tuple.Item1.ToString() + "请联系管理员！", strLogName);
                       
                            if (!string.IsNullOrWhiteSpace(strRespTxnSsn))
                            {
                                int saveReturn= dal.SaveOrder(strTxnOrderId, strRespTxnSsn, strSettleAmt);
                                if (saveReturn>0)
                                {
                                    OrderCore.LogResult("订单支付日志，写入成功:" + saveReturn.ToString(), strLogName);
                                }
                                else
                                {
                                    OrderCore.LogResult("订单支付日志，写入失败:" + saveReturn.ToString(), strLogName);
                                }
                            }
                        
                    }
                    // The invoice request runs only when the setting is exactly "0" and the status
                    // is 1, so the SaveOrder path above never reaches it.
                    if (ConfigHelper.GetValue("IsUseElectronicBill") == "0" && tuple.Item1 == 1)
                    {
                        // The endpoint is the configured base URL with a fixed path appended, and
                        // the app key goes into the request body.
                        string url = ConfigHelper.GetValue("interfaceUrl") + "/WJJTYS/InvoiceBill";
                        string appKey = ConfigHelper.GetValue("appKey");
                        int id = tuple.Item2;

                        // The body is built from the app key and the Item2 id and posted as JSON.
                        // The reply must parse as a JSON object with code and msg, or the
                        // exception falls to the catch below.
                        Newtonsoft.Json.Linq.JObject dPostData = UtilHelper.GetPostData(appKey, id);
                        Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Parse(
                            UtilHelper.GetPostStr(url, UtilHelper.ToJson(dPostData))
                            );
                        OrderCore.LogResult(jObject.ToString(), strLogName);
                        // A missing code converts to 0 and counts as success. A missing msg makes
                        // ToString throw, which the catch then logs.
                        int code = Convert.ToInt32(jObject["code"]);
                        string msg = jObject["msg"].ToString();
                        if (code == 0)
                        {
                            // success
                            string strBillCode = jObject["data"]["pBillNo"].ToString()+','+ jObject["data"]["pBillCode"].ToString();
                            OrderCore.LogResult("strBillCode:" + strBillCode, strLogName);
                           Tuple<int,string> tupleBill= dal.UpdateBillSuccReturn(tuple.Item2.ToString(), strBillCode);
                            OrderCore.LogResult("开票成功响应状态:" + tupleBill.Item1.ToString() +",相应消息:"+ tupleBill.Item2.ToString(), strLogName);
                        }
                        else
                        {
                            // Any non-zero code only logs msg. The payment update already made
                            // stays in place.
                            OrderCore.LogResult(msg, strLogName);
                        }

                    }

                    // Reached on every path through the try that does not throw, including the
                    // status-failure and invoice-error branches.
                    OrderCore.LogResult("TRADE_FINISHED执行用户支付OK,message:" + tuple.Item1.ToString() + ",billid:" + tuple.Item2.ToString(), strLogName);
                }
                catch (Exception ex)
                {
                    OrderCore.LogResult("TRADE_FINISHED:" + ex.ToString(), strLogName);
                }
                
            }
            else
            {
                   // A fee mismatch changes nothing in the database; this log line is the only
                   // record of it.
                   OrderCore.LogResult("金额不对", strLogName);
            }
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="strOrderID">订单号</param>
        /// <param name="orderDate">日期</param>
        /// <param name="strOrderTime">时间</param>
        /// <param name="rspDic">该订单支付返回值</param>
        /// <param name="strLogName">日志</param>
        /// <returns>处理结果JSON</returns>
        public string GetOrderQuery(string strOrderID, string orderDate, string strOrderTime,
            Dictionary<string, object> rspDic, string strLogName)
        {
            OrderCore.LogResultOS("查询订单strOrderID:" + strOrderID, strLogName);
            // The reply starts as success. Each failing branch overwrites returncode with 9999 and
            // sets a message, and the Hashtable is serialized as it stands at the end.
            Hashtable rtnHashtable = new Hashtable();
            rtnHashtable["returncode"] = "0000";
            rtnHashtable["msg"] = "操作成功！";

            DAL dal = new DAL();

            // Only an order that is not yet paid is processed. An order that IsPayOk reports as
            // paid skips everything and returns the default 0000 reply.
            if (!dal.IsPayOk(strOrderID))
            {
                // An empty response dictionary is reported as 订单不存在 before any key is checked.
                if (rspDic.Count > 0)
                {
                    object result_code = string.Empty;
                    object terminal_trace = string.Empty;
                    object channel_trade_no = string.Empty;
                    object total_fee = string.Empty;

                    // All four keys must be present. A missing key returns 参数不存在 without a
                    // database lookup. A key that is present but holds null fails at ToString
                    // below.
                    if (rspDic.ContainsKey("result_code") && rspDic.ContainsKey("terminal_trace")
                        && rspDic.ContainsKey("channel_trade_no") && rspDic.ContainsKey("total_fee"))
                    {

                        rspDic.TryGetValue("result_code", out result_code);
                        rspDic.TryGetValue("terminal_trace", out terminal_trace);
                        rspDic.TryGetValue("channel_trade_no", out channel_trade_no);
                        rspDic.TryGetValue("total_fee", out total_fee);

                        string strResult_code = result_code.ToString();
                        string strTerminal_trace = terminal_trace.ToString();
                        string strChannel_trade_no = channel_trade_no.ToString();
                        string strTotal_fee = total_fee.ToString();

                        // Only result_code "01" is treated as paid. Any other value replies 9999
                        // with 查询订单支付失败.
                        if (strResult_code == "01")
                        {
                            // The order is looked up by terminal_trace from the response.
                            // strOrderID serves only the IsPayOk check and the first log line.
                            string strActual_Fee = dal.GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", strTerminal_trace);
                            OrderCore.LogResultOS("查询订单支付成功返回记录：订单号strTxnOrderId:" + strTerminal_trace + ",交易单号strRespTxnSsn:" + strChannel_trade_no + ",金额strSettleAmt:" + strTotal_fee, strLogName);
                            if (string.IsNullOrWhiteSpace(strActual_Fee))
                            {
                                OrderCore.LogResultOS("查询订单strTxnOrderId:" + strTerminal_trace + "不存在strActual_Fee:" + strActual_Fee, strLogName);
                                rtnHashtable["returncode"] = "9999";
                                rtnHashtable["msg"] = "操作失败！";
                            }
                            else
                            {
                                // The stored yuan fee becomes whole cents, so 12.30 gives 1230,
                                // and is compared as text with total_fee. total_fee must therefore
                                // be a plain integer cent string like "1230"; "1230.00" or "01230"
                                // counts as a mismatch.
                                decimal dActual_Fee = decimal.Parse(strActual_Fee) * 100;
                                dActual_Fee = decimal.Round(dActual_Fee, 0);
                                if (dActual_Fee.ToString() == strTotal_fee)
                                {
                                    // The status and id have the same meaning as in GetNotify: 1
                                    // means success, and the id feeds the invoice request.
                                    Tuple<int,int> tuple = dal.SuccReturn_repair(strTerminal_trace, strChannel_trade_no);
                                    OrderCore.LogResultOS("查询订单TRADE_FINISHED执行用户支付trade_no:" + strChannel_trade_no + ",out_trade_no:" + strTerminal_trace + ",message:" + tuple.Item1.ToString() + ",billid:" + tuple.Item2.ToString(), strLogName);
                                    // A status other than 1 marks the reply failed but still
                                    // records the payment, provided a channel trade number exists.
                                    if (tuple.Item1 != 1)
                                    {
                                        rtnHashtable["returncode"] = "9999";
                                        rtnHashtable["msg"] = "操作失败！";
                                        OrderCore.LogResultOS("查询订单TRADE_FINISHED:付款成功，修改" + strTerminal_trace + "订单未成功，错误代码为：" + tuple.Item1.ToString() + "请联系管理员！", strLogName);
                                      

                                        if (!string.IsNullOrWhiteSpace(strChannel_trade_no))
                                        {
                                            // total_fee cents are turned back into yuan with two
                                            // decimals, so "1230" becomes 12.3 and then "12.30". A
                                            // non-numeric total_fee cannot reach this point
                                            // because it already failed the text match.
                                            int saveReturn=dal.SaveOrder(strTerminal_trace, strChannel_trade_no, (decimal.Parse(strTotal_fee) / 100).ToString("0.00"));
                                            if (saveReturn > 0)
                                            {
                                                // These two entries use LogResult, so they go to the
                                                // daily file without the os_ prefix, unlike the
                                                // other entries in this method.
                                                OrderCore.LogResult("订单支付日志，写入成功:" + saveReturn.ToString(), strLogName);
                                            }
                                            else
                                            {
                                                OrderCore.LogResult("订单支付日志，写入失败:" + saveReturn.ToString(), strLogName);
                                            }
                                        }
                                            
                                       

                                    }
                                    // This is the same invoice step as GetNotify, but with no
                                    // catch: an HTTP or JSON failure propagates to the caller
                                    // instead of producing a reply.
                                    if (ConfigHelper.GetValue("IsUseElectronicBill") == "0" && tuple.Item1 == 1)
                                    {
                                        string url = ConfigHelper.GetValue("interfaceUrl") + "/WJJTYS/InvoiceBill";
                                        string appKey = ConfigHelper.GetValue("appKey");
                                        int id = tuple.Item2;

                                        Newtonsoft.Json.Linq.JObject dPostData = UtilHelper.GetPostData(appKey, id);
                                        Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Parse(
                                            UtilHelper.GetPostStr(url, UtilHelper.ToJson(dPostData))
                                            );
                                        OrderCore.LogResultOS(jObject.ToString(), strLogName);
                                        int code = Convert.ToInt32(jObject["code"]);
                                        string msg = jObject["msg"].ToString();
                                        if (code == 0)
                                        {
                                            // success
                                            string strBillCode = jObject["data"]["pBillNo"].ToString() + ',' + jObject["data"]["pBillCode"].ToString();
                                            OrderCore.LogResultOS("查询订单strBillCode:" + strBillCode, strLogName);

                                            Tuple<int, string> tupleBill = dal.UpdateBillSuccReturn(tuple.Item2.ToString(), strBillCode);
                                            OrderCore.LogResultOS("查询订单开票成功响应状态:" + tupleBill.Item1.ToString() + ",相应消息:" + tupleBill.Item2.ToString(), strLogName);
                                        }
                                        else
                                        {
                                            // Unlike GetNotify, an invoice error turns the whole
                                            // reply into 9999 even though the payment status was
                                            // already updated.
                                            rtnHashtable["returncode"] = "9999";
                                            rtnHashtable["msg"] = "操作失败！";
                                            OrderCore.LogResultOS(msg, strLogName);
                                        }

                                    }

                                    OrderCore.LogResultOS("查询订单TRADE_FINISHED执行用户支付message:" + tuple.Item1.ToString() + ",billid:" + tuple.Item2.ToString(), strLogName);
                                   
                                }
                                else
                                {
                                    rtnHashtable["returncode"] = "9999";
                                    rtnHashtable["msg"] = "操作失败！";
                                    OrderCore.LogResultOS("查询订单金额不对", strLogName);
                                }
                            }
                        }
                        else
                        {
                            rtnHashtable["returncode"] = "9999";
                            rtnHashtable["msg"] = "操作失败！";
                            OrderCore.LogResultOS("查询订单支付失败", strLogName);
                        }
                    }
                    else
                    {
                        rtnHashtable["returncode"] = "9999";
                        rtnHashtable["msg"] = "参数不存在！";
                        OrderCore.LogResultOS("参数result_code--terminal_trace--channel_trade_no--total_fee字段不存在", strLogName);
                    }

                }
                else
                {
                    rtnHashtable["returncode"] = "9999";
                    rtnHashtable["msg"] = "订单不存在！";
                    OrderCore.LogResultOS("订单不存在", strLogName);
                }
            }
            
            // The serialized object always carries just the returncode and msg keys.
            return JsonConvert.SerializeObject(rtnHashtable);
        }

        /// <summary>
        /// 订单退款
        /// </summary>
        /// <param name="strOrderID">订单号</param>
        /// <param name="rspDic">支付通知参数</param>
        /// <param name="strLogName">日志</param>
        /// <returns>处理结果JSON</returns>
        public string GetOrderRefund(string strOrderID,
           Dictionary<string, string> rspDic, string strLogName)
        {
            OrderCore.LogResultOS("订单退款strOrderID:" + strOrderID, strLogName);
            Hashtable rtnHashtable = new Hashtable();
            rtnHashtable["returncode"] = "0000";
            rtnHashtable["msg"] = "操作成功！";

            DAL dal = new DAL();



            // The reverse of the check in GetOrderQuery: only an order that IsPayOk reports as
            // paid is considered for a refund. An unpaid order gets 此订单未缴费不能退款.
            if (dal.IsPayOk(strOrderID))
            {
                // An empty dictionary replies 订单退款号不存在 before any key is checked.
                if (rspDic.Count > 0)
                {
                    string result_code = string.Empty;
                    string terminal_trace = string.Empty;
                    string channel_refund_no = string.Empty;
                    string refund_fee = string.Empty;
                    string return_msg = string.Empty;

                    // All five keys, including return_msg, must be present. Missing ones produce
                    // 订单退款参数不存在 and no database lookup.
                    if (rspDic.ContainsKey("result_code") && rspDic.ContainsKey("terminal_trace")
                        && rspDic.ContainsKey("channel_refund_no") && rspDic.ContainsKey("refund_fee") && rspDic.ContainsKey("return_msg"))
                    {

                        rspDic.TryGetValue("result_code", out result_code);
                        rspDic.TryGetValue("return_msg", out return_msg);
                        rspDic.TryGetValue("terminal_trace", out terminal_trace);
                        rspDic.TryGetValue("channel_refund_no", out channel_refund_no);
                        rspDic.TryGetValue("refund_fee", out refund_fee);

                        // "01" is a completed refund that is checked against the fee. "02" means
                        // the order was already refunded and replies 888888 with the gateway's
                        // return_msg. Any other code replies 9999.
                        if (result_code == "01")
                        {
                            string strActual_Fee = dal.GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", terminal_trace);
                            OrderCore.LogResultOS("订单退款成功返回记录：订单号strTxnOrderId:" + terminal_trace + ",交易单号strRespTxnSsn:" + channel_refund_no + ",金额strSettleAmt:" + refund_fee, strLogName);
                            if (string.IsNullOrWhiteSpace(strActual_Fee))
                            {
                                OrderCore.LogResultOS("订单退款strTxnOrderId:" + terminal_trace + "不存在此金额strActual_Fee:" + strActual_Fee, strLogName);
                                rtnHashtable["returncode"] = "9999";
                                rtnHashtable["msg"] = "操作失败！";
                            }
                            else
                            {
                                // The stored fee in cents is compared numerically with refund_fee.
                                // Against a 50.00 fee (5000 cents), "3000" passes and "6000"
                                // fails.
                                decimal dActualFees = decimal.Parse(strActual_Fee) * 100;
                                dActualFees = decimal.Round(dActualFees, 0);
                                // An empty refund_fee counts as 0 and so always passes. A
                                // non-numeric value throws FormatException out of the method,
                                // because there is no catch here.
                                decimal dSettleAmt = string.IsNullOrWhiteSpace(refund_fee) ? 0 : decimal.Parse(refund_fee);
                                OrderCore.LogResultOS("dActualFees：" + dActualFees.ToString() + "，dSettleAmt：" + dSettleAmt.ToString(), strLogName);
                                // A passing amount only writes a log line. No DAL call is made,
                                // and the reply stays 0000.
                                if (dActualFees >= dSettleAmt)
                                {
                                    OrderCore.LogResultOS("订单退款内部执行中", strLogName);
                                }
                                else
                                {
                                    rtnHashtable["returncode"] = "9999";
                                    rtnHashtable["msg"] = "操作失败！";
                                    OrderCore.LogResultOS("订单退款金额不对", strLogName);
                                }
                            }
                        }
                        else if(result_code=="02")
                        {
                            rtnHashtable["returncode"] = "888888";
                            // The gateway's own return_msg is passed through as the reply message.
                            rtnHashtable["msg"] = return_msg;
                            OrderCore.LogResultOS("此订单已退款成功,请不要重复操作："+ return_msg, strLogName);
                        }
                        else
                        {
                            rtnHashtable["returncode"] = "9999";
                            rtnHashtable["msg"] = "操作失败！";
                            OrderCore.LogResultOS("订单退款失败："+ return_msg, strLogName);
                        }
                    }
                    else
                    {
                        rtnHashtable["returncode"] = "9999";
                        rtnHashtable["msg"] = "订单退款参数不存在！";
                        OrderCore.LogResultOS("订单退款参数result_code--terminal_trace--channel_refund_no--refund_fee字段不存在", strLogName);
                    }

                }
                else
                {
                    rtnHashtable["returncode"] = "9999";
                    rtnHashtable["msg"] = "订单退款号不存在！";
                    OrderCore.LogResultOS("订单退款号不存在", strLogName);
                }
            }
            else
            {
                rtnHashtable["returncode"] = "9999";
                rtnHashtable["msg"] = "此订单未缴费不能退款！";
                OrderCore.LogResultOS("此订单未缴费不能退款！" , strLogName);
            }
            // Every path reaches this point, because no branch returns early.
            return JsonConvert.SerializeObject(rtnHashtable);
        }
    }
}
