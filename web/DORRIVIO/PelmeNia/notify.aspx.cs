/*
 * Handles a payment notification posted as a form. It copies the form fields into a dictionary and
 * logs them, then checks an MD5 signature over the remaining fields using a configured key. For a
 * successful trade, it compares the reported amount in cents with the order amount stored in the
 * database. When the two match, it marks the order paid through DAL.SuccReturn and writes a
 * payment log row if that call does not report 1; when electronic billing is configured, it also
 * requests an invoice and stores the returned bill numbers. The reply text ("success", "fail",
 * "error" or a Chinese error message) tells the sender whether the notification was accepted.
 */
using System;
using System.Data;
using System.Collections.Generic;

public partial class DORRIVIO_PelmeNia_notify : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        // Values are stored as strings despite the object type. A field posted more than once
        // arrives as one comma-joined string, because Request.Form is a NameValueCollection that
        // joins repeated values.
        Dictionary <string, object> postData = new Dictionary<string, object>();//post数据集合
        for (int i = 0; i < Request.Form.Count; i++)
        {
            postData.Add(Request.Form.Keys[i], Request.Form[i].ToString());
        }
        // Builds one log line of every field, including sign, in the form
        // "retcode:0---,trade_state:0---,".
        string strTest = "";
        foreach (KeyValuePair<string, object> kv in postData)
        {
            strTest += kv.Key + ":" + kv.Value + "---,";
        }
        PelmeNia.TFCore.LogResult("异步回调strTest:" + strTest, "天府支付类");
        // An empty form gets the reply "无通知参数" and changes nothing.
        if (postData.Count > 0)
        {
            // A missing sign is answered with "error" before any other field is checked.
            if (!postData.ContainsKey("sign"))
            {
                PelmeNia.TFCore.LogResult("没有签名", "天府支付类");
                Response.Write("error");
                return;
            }
            // These defaults are only overwritten inside the branch that requires all seven keys,
            // so they are never read while still empty.
            object objSign = string.Empty;//返回签名
            object objRetcode = string.Empty;//返回状态
            object objTrade_state = string.Empty;//支付状态
            object objOuttrade_no = string.Empty;//订单号
            object objTransaction_id = string.Empty;//交易流水号
            object objTotal_fee = string.Empty;//金额
            object objDiscount = string.Empty;//优惠金额

            // sign_type is not required here; if any listed key is absent, the reply is "参数不存在".
            if (postData.ContainsKey("sign") && postData.ContainsKey("retcode") && postData.ContainsKey("trade_state") && postData.ContainsKey("out_trade_no") && postData.ContainsKey("bank_transno") && postData.ContainsKey("total_fee") && postData.ContainsKey("discount"))
            {
                //返回消息
                postData.TryGetValue("sign", out objSign);
                postData.TryGetValue("retcode", out objRetcode);
                postData.TryGetValue("trade_state", out objTrade_state);
                postData.TryGetValue("out_trade_no", out objOuttrade_no);
                postData.TryGetValue("bank_transno", out objTransaction_id);
                postData.TryGetValue("total_fee", out objTotal_fee);
                postData.TryGetValue("discount", out objDiscount);
                //签名和签名类型不参与验签，需要移除
                postData.Remove("sign");
                // Remove on an absent sign_type just returns false, so notifications without it
                // still verify.
                postData.Remove("sign_type");
                //拼接后，按照ASCII 码顺序排序，进行MD5运算，得到签名值与返回的签名进行比对
                Dictionary<string, object> tmpData = PelmeNia.TFUtil.BuildParamFilter(postData);
                string strParam = PelmeNia.TFUtil.BuildParamStr(tmpData);
                // The key comes from the tf_appkey setting. The computed signature is lower-cased
                // before the case-sensitive Equals, so a posted sign in upper case fails
                // verification.
                string strSignRshNew = PelmeNia.TFUtil.MD5Encrypt(strParam, PelmeNia.TFCore.GetValue("tf_appkey"));
                string strSignRsh = Convert.ToString(objSign);
                if (strSignRsh.Equals(strSignRshNew.ToLower()))
                {
                    string strRetcode = Convert.ToString(objRetcode);//返回状态
                    string strTrade_state = Convert.ToString(objTrade_state);//支付状态
                    string strTxnOrderId = Convert.ToString(objOuttrade_no);//订单号
                    string strRespTxnSsn = Convert.ToString(objTransaction_id);//交易流水号
                    // Convert.ToDecimal parses with the current culture, and a non-numeric value
                    // throws here, outside the try block below.
                    Decimal totalFee = Convert.ToDecimal(objTotal_fee);   //支付金额
                    Decimal discount = Convert.ToDecimal(objDiscount);       //优惠金额

                    // The reported order amount includes the discount; for example, total_fee 9.90
                    // plus discount 0.10 gives "10.00".
                    string strSettleAmtRep = (totalFee + discount).ToString();//订单总金额
                    // Converts to whole cents for comparison: 10.00 * 100 = 1000.0000, which
                    // rounds to "1000". decimal.Round with 0 decimals uses banker's rounding, so
                    // 12.5 becomes 12.
                    string strReMoney = (decimal.Round((totalFee + discount) * 100, 0)).ToString();
                    PelmeNia.TFCore.LogResult("返回金额核对用strReMoney:" + strReMoney, "天府支付类");
                    if (strTrade_state == "0")//成功
                    {

                        // Reads FDEBITTOTAL from SCHOOL_SKFREE for the row whose MARKETBH equals
                        // the order number. An empty result means no such order, and txnAmt is
                        // then 0.
                        string strActual_Fee = new DAL().GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", strTxnOrderId);//数据库金额
                        decimal txnAmt = string.IsNullOrWhiteSpace(strActual_Fee) ? 0 : decimal.Parse(strActual_Fee);
                        txnAmt = txnAmt * 100;
                        // A stored value of "10" becomes 1000 and then "1000", which matches the
                        // 9.90 + 0.10 example above.
                        string strActualMoney = decimal.Round(txnAmt, 0).ToString();
                        PelmeNia.TFCore.LogResult("直接取数据库金额核对用strActualMoney:" + strActualMoney, "天府支付类");
                        PelmeNia.TFCore.LogResult("异步通知订单支付成功返回记录：订单号strTxnOrderId:" + strTxnOrderId + ",交易单号strRespTxnSsn:" + strRespTxnSsn + ",金额strSettleAmt:" + strSettleAmtRep, "天府支付类");
                        // An unknown order is only logged; control still reaches the "success"
                        // reply.
                        if (string.IsNullOrWhiteSpace(strActual_Fee))
                        {
                            PelmeNia.TFCore.LogResult("异步通知订单strTxnOrderId:" + strTxnOrderId + "不存在strActual_Fee:" + strActual_Fee, "天府支付类");
                        }
                        else if (strReMoney == strActualMoney)
                        {
                            try
                            {

                                // SuccReturn is called only after the signature and amount checks
                                // pass. Item1 equal to 1 counts as a successful update, and Item2
                                // is later used as the bill id.
                                Tuple<int, int, string, string> SuccReturn = new DAL().SuccReturn(strTxnOrderId, strRespTxnSsn);
                                PelmeNia.TFCore.LogResult("TRADE_FINISHED执行用户支付trade_no:" + strRespTxnSsn + ",out_trade_no:" + strTxnOrderId + ",message:" + SuccReturn.Item1.ToString() + ",billid:" + SuccReturn.Item2.ToString(), "天府支付类");

                                if (SuccReturn.Item1 != 1)
                                {
                                    PelmeNia.TFCore.LogResult("TRADE_FINISHED:付款成功，修改" + strTxnOrderId + "订单未成功，错误代码为：" + SuccReturn.Item1 + "请联系管理员！", "天府支付类");
                                
                                    //修改订单失败，添加日志
                                    if (!string.IsNullOrWhiteSpace(strRespTxnSsn))
                                    {
                                        // The payment log row is written only when the update did
                                        // not report 1 and a transaction number is present; a
                                        // result above 0 is logged as written.
                                        int RetVal = new DAL().SaveOrder(strTxnOrderId, strRespTxnSsn, strSettleAmtRep);
                                        if (RetVal > 0)
                                        {
                                            PelmeNia.TFCore.LogResult("订单支付日志，写入成功:" + RetVal, "天府支付类");
                                        }
                                        else
                                        {
                                            PelmeNia.TFCore.LogResult("订单支付日志，写入失败:" + RetVal, "天府支付类");
                                        }
                                    }
                                }

                                //启用电子票据时开票
                                string IsUseElectronicBill = ConfigHelper.GetValue("IsUseElectronicBill");    //是否有电子票据的地区
                                // "0" here selects invoicing; the invoice is requested only for an
                                // order SuccReturn marked paid, using Item2 as the bill id.
                                if (IsUseElectronicBill == "0" && SuccReturn.Item1 == 1)
                                {
                                    // Settings are read on every notification, so configuration
                                    // changes apply without restarting.
                                    string interfaceUrl = ConfigHelper.GetValue("interfaceUrl");//接口传输地址
                                    interfaceUrl += @"/WJJTYS/InvoiceBill";
                                    string appKey = ConfigHelper.GetValue("appKey");   //身份标识key
                                    int pBillId = SuccReturn.Item2;   //要开票的订单编号
                                    // Posts a JSON body built from appKey and pBillId to
                                    // interfaceUrl and takes the reply as text. A failing request
                                    // throws into the catch below.
                                    string responseString = UtilHelper.GetPostStr(interfaceUrl, UtilHelper.ToJson(UtilHelper.GetPostData(appKey, pBillId)));//传JSON串参数
                                    // JObject.Parse throws on a non-JSON reply, and missing "msg"
                                    // or "data" fields cause a null reference; the catch below
                                    // logs these and answers "fail", so the bank sends the notice
                                    // again.
                                    Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Parse(responseString);

                                    PelmeNia.TFCore.LogResult(jObject.ToString(), "天府支付类");
                                    // A code of 0 means the invoice was issued; any other code
                                    // only logs msg and leaves the order untouched.
                                    int code = Convert.ToInt32(jObject["code"]);
                                    string msg = jObject["msg"].ToString();
                                    if (code == 0)
                                    {
                                        // Joins the two returned identifiers with a comma, for
                                        // example "12345,ABC". UpdateBillSuccReturn stores this
                                        // string against the bill id from SuccReturn.
                                        string strBillCode = jObject["data"]["pBillNo"].ToString() + "," + jObject["data"]["pBillCode"].ToString();
                                        PelmeNia.TFCore.LogResult("strBillCode:" + strBillCode, "天府支付类");
                                        Tuple<int, string> SuccInvoice = new DAL().UpdateBillSuccReturn(SuccReturn.Item2.ToString(), strBillCode);
                                        PelmeNia.TFCore.LogResult("开票成功响应状态:" + SuccInvoice.Item1.ToString() + ",相应消息:" + SuccInvoice.Item2.ToString(), "天府支付类");
                                    }
                                    else
                                    {
                                        PelmeNia.TFCore.LogResult(msg, "天府支付类");
                                    }
                                }

                                // This line is logged whether or not an invoice was requested.
                                PelmeNia.TFCore.LogResult("TRADE_FINISHED执行用户支付message:" + SuccReturn.Item1.ToString() + ",billid:" + SuccReturn.Item2.ToString(), "天府支付类");
                            }
                            catch (Exception ex)
                            {
                                // Any exception from the update, the log write or the invoice call
                                // ends the request with "fail", skipping the "success" reply.
                                PelmeNia.TFCore.LogResult("TRADE_FINISHED:" + ex.ToString(), "天府支付类");
                                Response.Write("fail");
                                return;
                            }


                        }
                        else
                        {
                            // A cent mismatch is only logged, and the order is not updated.
                            PelmeNia.TFCore.LogResult("金额不对", "天府支付类");
                        }

                    }
                    else
                    {
                        // Any trade_state other than "0" is logged and ignored.
                        PelmeNia.TFCore.LogResult("其它没收到成功通知:不操作:" + strTrade_state, "天府支付类");
                    }
                    // "success" is written for every verified notification, including amount
                    // mismatches, unknown orders and non-zero trade_state, so the bank stops
                    // resending even when the order was not updated; an exception inside the try
                    // answers "fail" above.
                    Response.Write("success");
                }
                else
                {
                    // A signature mismatch changes nothing and answers "fail".
                    PelmeNia.TFCore.LogResult("验签失败", "天府支付类");
                    Response.Write("fail");
                }
            }
            else
            {
                PelmeNia.TFCore.LogResult("参数sign--trade_state--out_trade_no--transaction_id--total_fee--discount字段不存在", "天府支付类");
                Response.Write("参数不存在");
                return;
            }
        }
        else
        {
            PelmeNia.TFCore.LogResult("无通知参数", "天府支付类");
            Response.Write("无通知参数");
        }
    }
}
