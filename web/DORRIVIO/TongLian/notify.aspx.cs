/*
 * Handles an asynchronous payment notice that the TongLian (Allinpay) gateway posts as a form, and
 * writes a one-word or short-text reply that the gateway reads. The posted fields are copied into
 * a dictionary, logged, and checked for a signature against AppConstants.APPKEY. If the status is
 * "0000", the amount stored for the order is compared in fen with trxamt, and on a match
 * DAL.SuccReturn marks the order paid. Electronic invoicing may then follow, using the bill id
 * that SuccReturn returned. Every step is logged through TLCore.LogResult under one shared
 * category.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using TLPayApi;

public partial class DORRIVIO_TongLian_notify : System.Web.UI.Page
{

    /// <summary>
    /// Each path ends with its own reply: "error" when there is no sign, "fail" when verification
    /// fails or the order update throws, "success" for a complete notice, and plain text when
    /// fields or the whole form are missing.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        Dictionary<string, string> parms = new Dictionary<string, string>();
        for (int i = 0; i < Request.Form.Count; i++)
        {
            // Indexing Request.Form by position returns all values posted under one name joined by
            // commas, so each key appears only once here.
            parms.Add(Request.Form.Keys[i], Request.Form[i].ToString());
        }
        // Builds a "key:value," line of every posted field, sign included, so the raw notice is in
        // the log before any check runs.
        string strTest = "";
        foreach (var t in parms)
        {
            strTest += t.Key + ":" + t.Value + ",";
        }
        TLCore.LogResult("异步回调strTest:" + strTest, "通联支付类");
        // An empty form skips all checks and gets the "无通知参数" text reply.
        if (parms.Count > 0)
        {
            //先验证签名是否一致
            if (!parms.ContainsKey("sign"))
            {
                TLCore.LogResult("没有签名", "通联支付类");
                Response.Write("error");
                return;
            }
            // The whole dictionary, sign included, is passed to validSign together with the shared
            // APPKEY.
            if (AppUtil.validSign(parms, AppConstants.APPKEY))
            { //验签成功
                //交易状态
                string strTrxStatus = string.Empty;
                //商户订单号
                string strTxnOrderId = string.Empty;
                //系统参考交易单号
                string strRespTxnSsn = string.Empty;
                //交易金额
                string strSettleAmt = string.Empty;

                //批次方式返回参数cusorderid trxstatus chnltrxid trxamt
                if (parms.ContainsKey("trxstatus") && parms.ContainsKey("cusorderid") && parms.ContainsKey("chnltrxid") && parms.ContainsKey("trxamt"))
                {
                    // TryGetValue cannot miss here because the ContainsKey test above guarantees
                    // all four keys.
                    parms.TryGetValue("trxstatus", out strTrxStatus);
                    parms.TryGetValue("cusorderid", out strTxnOrderId);
                    parms.TryGetValue("chnltrxid", out strRespTxnSsn);
                    parms.TryGetValue("trxamt", out strSettleAmt);
                    // Only status "0000" leads to database work; any other status is logged and
                    // still answered with "success" below.
                    if (strTrxStatus == "0000")
                    {
                        // Looks up the FDEBITTOTAL amount stored for this order id; a blank result
                        // is treated as an unknown order and nothing is updated.
                        string stractual_Fee = new DAL().GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", strTxnOrderId);

                        TLCore.LogResult("异步通知订单支付成功返回记录：订单号strTxnOrderId:" + strTxnOrderId + ",交易单号strRespTxnSsn:" + strRespTxnSsn + ",金额strSettleAmt:" + strSettleAmt, "通联支付类");

                        if (string.IsNullOrWhiteSpace(stractual_Fee))
                        {
                            TLCore.LogResult("异步通知订单strTxnOrderId:" + strTxnOrderId + "不存在strActual_Fee:" + stractual_Fee, "通联支付类");
                        }
                        else
                        {
                            decimal Actual_Fee = decimal.Parse(stractual_Fee);
                            // The stored amount is in yuan and trxamt is in fen, so the amount is
                            // multiplied by 100 before comparing.
                            decimal dFees = Actual_Fee * 100;//转换金额为分
                            string strActualFees = dFees.ToString();
                            // The parse and round drop the scale, so stored "12.50" becomes
                            // 1250.00 and then "1250". Without it, the text "1250.00" would never
                            // equal trxamt "1250".
                            strActualFees = decimal.Round(decimal.Parse(strActualFees), 0).ToString();

                            TLCore.LogResult("strActualFees:" + strActualFees, "通联支付类");
                            // This is an exact string match, so the gateway amount must have the
                            // same digits with no padding or decimals.
                            if (strActualFees == strSettleAmt)
                            {
                                try
                                {
                                    //返回订单结果
                                    Tuple<int, int, string, string> succreturn = new DAL().SuccReturn(strTxnOrderId, strRespTxnSsn);// 支付成功更新订单
                                    // Item1 is the update result code, where 1 means success, and
                                    // Item2 is the bill id that invoicing uses.
                                    TLCore.LogResult("TRADE_FINISHED执行用户支付trade_no:" + strRespTxnSsn + ",out_trade_no:" + strTxnOrderId + ",message:" + succreturn.Item1.ToString() + ",billid:" + succreturn.Item2.ToString(), "通联支付类");
                                    if (succreturn.Item1 != 1)
                                    {
                                        TLCore.LogResult("TRADE_FINISHED:付款成功，修改" + strTxnOrderId + "订单未成功，错误代码为：" + succreturn.Item1 + "请联系管理员！", "通联支付类");
                                        // When the order update did not return 1, the payment is
                                        // still recorded through SaveOrder, but only if the
                                        // gateway sent a transaction id.
                                        if (!string.IsNullOrWhiteSpace(strRespTxnSsn))
                                        {
                                            int intOrderPayLog = new DAL().SaveOrder(strTxnOrderId, strRespTxnSsn, strSettleAmt);
                                            if (intOrderPayLog > 0)
                                            {
                                                TLCore.LogResult("订单支付日志，写入成功:" + intOrderPayLog, "通联支付类");
                                            }
                                            else
                                            {
                                                TLCore.LogResult("订单支付日志，写入失败:" + intOrderPayLog, "通联支付类");
                                            }
                                        }
                                    }
                                    // Invoicing runs only when the order update succeeded, using
                                    // the bill id SuccReturn returned. A value of "0" turns
                                    // invoicing on.
                                    string strIsUseElectronicBill = ConfigHelper.GetValue("IsUseElectronicBill");
                                    if (strIsUseElectronicBill == "0" && succreturn.Item1 == 1)
                                    {
                                        string interfaceurl = ConfigHelper.GetValue("interfaceUrl");
                                        // The invoice endpoint is the configured interfaceUrl with
                                        // a fixed path added to it.
                                        var requesturl = interfaceurl + "/WJJTYS/InvoiceBill";
                                        string appKey = ConfigHelper.GetValue("appKey");//秘钥
                                        int intbillId = succreturn.Item2;
                                        // The request body is built from the configured appKey and
                                        // the bill id, then serialised to JSON.
                                        var jsonObj = UtilHelper.GetPostData(appKey, intbillId);

                                        var postStr = UtilHelper.ToJson(jsonObj);
                                        //发送请求
                                        Newtonsoft.Json.Linq.JObject jobjResult = Newtonsoft.Json.Linq.JObject.Parse(UtilHelper.GetPostStr(requesturl, postStr));
                                        TLCore.LogResult(jobjResult.ToString(), "通联支付类");
                                        //状态码
                                        int statuscode = Convert.ToInt32(jobjResult["code"]);
                                        //状态信息
                                        string msg = jobjResult["msg"].ToString();
                                        // A code of 0 means the invoice was issued; for any other
                                        // code, only msg is logged and the order stays paid.
                                        if (statuscode == 0)
                                        {
                                            //发票ID
                                            string strBillCode = jobjResult["data"]["pBillNo"].ToString() + "," + jobjResult["data"]["pBillCode"].ToString();
                                            TLCore.LogResult("strBillCode:" + strBillCode, "通联支付类");
                                            // Saves that reference against the bill id from
                                            // SuccReturn.
                                            Tuple<int, string> UpdateBillSuccReturn = new DAL().UpdateBillSuccReturn(succreturn.Item2.ToString(), strBillCode);

                                            TLCore.LogResult("开票成功响应状态:" + UpdateBillSuccReturn.Item1.ToString() + ",相应消息:" + UpdateBillSuccReturn.Item2.ToString() + "", "通联支付类");
                                        }
                                        else
                                        {
                                            TLCore.LogResult(msg, "通联支付类");
                                        }
                                    }
                                    TLCore.LogResult("TRADE_FINISHED执行用户支付message:" + succreturn.Item1.ToString() + ",billid:" + succreturn.Item2.ToString(), "通联支付类");

                                }
                                catch (Exception exc)
                                {
                                    // Any exception in the try, including the invoicing call,
                                    // lands here, so the gateway can get "fail" even after
                                    // SuccReturn has already updated the order.
                                    TLCore.LogResult("TRADE_FINISHED:" + exc.ToString(), "通联支付类");
                                    Response.Write("fail");
                                    return;
                                }

                            }
                            else
                            {
                                // When the amounts differ, the order is left unpaid, but the
                                // notice is still answered with "success".
                                TLCore.LogResult("金额不对", "通联支付类");
                            }
                        }
                    }
                    else
                    {
                        TLCore.LogResult("其它没收到成功通知:不操作:" + strTrxStatus, "通联支付类");
                    }
                    // Any notice with all four fields gets "success" regardless of what happened
                    // above, unless recording the payment threw ("fail" above).
                    Response.Write("success");
                    return;
                }
                else
                {
                    TLCore.LogResult("参数trxstatus--cusorderid--chnltrxid--trxamt字段不存在", "通联支付类");
                    // A signed notice that lacks one of the four fields gets this plain-text reply
                    // instead of "success".
                    Response.Write("参数不存在");
                    return;
                }
            }
            else
            {
                TLCore.LogResult("验证失败", "通联支付类");
                // A signature that does not verify is answered with "fail", and no field is read.
                Response.Write("fail");
                return;
            }
        }
        else
        {
            TLCore.LogResult("无通知参数", "通联支付类");
            Response.Write("无通知参数");
            return;
        }

    }
}
