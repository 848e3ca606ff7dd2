/*
 * Handles the payment provider's asynchronous notice, posted as a JSON body. The page deserializes
 * the body into NofifyModel, rebuilds a field dictionary and compares its MD5 signature with
 * key_sign. For a correctly signed, paid notice it reads the order's stored fee, converts it to
 * fen and compares it as text with total_fee. It then records the payment through DAL.SuccReturn,
 * falls back to DAL.SaveOrder if that update fails, and can request an electronic invoice. Every
 * reply is JSON, with return_code "01" when the notice was handled and "02" otherwise.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.IO;
using Newtonsoft.Json;
using SBPayApi;

public partial class DORRIVIO_SBPay_notify: System.Web.UI.Page
{
  
    #region 页面调用
    /// <summary>
    /// 执行页面
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Only POST requests are processed; any other method falls to the else branch and gets a
        // "02" protocol error.
        if (Request.RequestType == "POST")
        {
            StreamReader reader = new StreamReader(Request.InputStream);

            string strJsonData = reader.ReadToEnd();
            // The raw body is logged before any validation, so even rejected notices leave a
            // trace.
            SBCore.LogResult("异步回调strJsonData:" + strJsonData, "扫呗支付类");


            if (string.IsNullOrWhiteSpace(strJsonData))
            {
                 SBCore.LogResult("无通知参数", "扫呗支付类");

                string result = @"{""return_code"":""02"",""return_msg"":""无通知参数""}";
                Response.Write(result);
                return;
            }
            // Fields absent from the JSON keep their default values, so the signature below is
            // computed over whatever the notice actually supplied.
            NofifyModel model_resp = JsonConvert.DeserializeObject<NofifyModel>(strJsonData);
            string key_sign = model_resp.key_sign;
            if (string.IsNullOrWhiteSpace(key_sign))
            {
                SBCore.LogResult("没有签名", "扫呗支付类");
                string result = @"{""return_code"":""02"",""return_msg"":""没有签名""}";
                Response.Write(result);
                return;
            }

            // The signature input is exactly these fields, and attach is always added as an empty
            // string whatever the notice carried. Adding, removing or changing an entry here
            // changes the computed sign and makes every notice fail verification.
            Dictionary<string, string> dicSign = new Dictionary<string, string>();
            dicSign.Add("return_code", model_resp.return_code);
            dicSign.Add("return_msg", model_resp.return_msg);
            dicSign.Add("result_code", model_resp.result_code);
            dicSign.Add("pay_type", model_resp.pay_type);
            dicSign.Add("user_id", model_resp.user_id);
            dicSign.Add("merchant_name", model_resp.merchant_name);
            dicSign.Add("merchant_no", model_resp.merchant_no);
            dicSign.Add("terminal_id", model_resp.terminal_id);
            dicSign.Add("terminal_trace", model_resp.terminal_trace);//对于NATIVE支付方式，这个是下单时传入的终端交易号
            dicSign.Add("terminal_time", model_resp.terminal_time);
            dicSign.Add("total_fee", model_resp.total_fee);
            dicSign.Add("end_time", model_resp.end_time);
            dicSign.Add("out_trade_no", model_resp.out_trade_no);//扫呗流水号
            dicSign.Add("channel_trade_no", model_resp.channel_trade_no);
            dicSign.Add("attach", "");

            //不参与签名的参数 store_id str_info pay_result

            string sign = SBUtil.Md5Encryp(dicSign, true);
            // return_code is checked before the signature, so a notice whose return_code is not
            // "01" is answered with its own return_msg without being verified.
            if ("01".Equals(model_resp.return_code))//通信成功
            {
                // The computed sign is lowercased but key_sign is compared as received, so only a
                // lowercase key_sign can match.
                if (key_sign.Equals(sign.ToLower()))//验签成功
                {
                    string return_code = model_resp.return_code;//返回状态码
                    string result_code = model_resp.result_code;//不等于00则交易失败
                    // The merchant order number comes from terminal_trace. The local named
                    // out_trade_no therefore does not hold the notice's out_trade_no field.
                    string out_trade_no = model_resp.terminal_trace;//商家订单号，商户系统内部的定单号,32个字符内、可包含字母, [确保在商户系统唯一]
                    string transaction_id = model_resp.channel_trade_no;//扫呗交易订单号
                    string strSettleAmt = model_resp.total_fee;
                    // Only result_code "01" counts as paid; any other value is answered with "02"
                    // at the else branch and nothing is recorded.
                    if(result_code == "01")
                    {
                        //--------------根据自己业务场景执行后续相应操作----------------
                        //商户订单业务逻辑处理完成后返回 SUCCESS 给扫呗支付的服务器
                        //根据返回的商家订单号 获取相应订单的实付金额 和通知返回的金额对比
                        string strActual_Fee = new DAL().GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", out_trade_no);
                        SBCore.LogResult("异步通知订单支付成功返回记录：订单号strTxnOrderId:" + out_trade_no + ",交易单号strRespTxnSsn:" + transaction_id + ",金额strSettleAmt:" + strSettleAmt, "扫呗支付类");
                        // A blank result means no order matches this number. The reply is still
                        // the "01" success JSON, and nothing is recorded.
                        if (string.IsNullOrWhiteSpace(strActual_Fee))
                        {
                            SBCore.LogResult("异步通知订单strTxnOrderId:" + out_trade_no + "不存在strActual_Fee:" + strActual_Fee, "扫呗支付类");
                            //最后返回 
                            string noOrderResult = @"{""return_code"":""01"",""return_msg"":""success""}";
                            Response.Write(noOrderResult);
                            return;
                        }
                        //存在订单 判断金额是否匹配
                        decimal Actual_Fee_Decimal = decimal.Parse(strActual_Fee);

                        // The stored fee is multiplied by 100 to get fen, because total_fee
                        // arrives in fen.
                        Actual_Fee_Decimal = (Actual_Fee_Decimal) * (new decimal(100));

                        string Actual_Fee_Str = Actual_Fee_Decimal.ToString();

                        // Rounds to whole fen and drops the trailing zeros so that the string
                        // comparison can match. For example, a stored 12.50 becomes 1250.00 and
                        // then "1250", which equals a total_fee of "1250".
                        string Actual_Fee_NOPoint = decimal.Round(decimal.Parse(Actual_Fee_Str), 0).ToString();
                        // A mismatched amount is only logged. Control still reaches the "01"
                        // success reply after the else block.
                        if (Actual_Fee_NOPoint != strSettleAmt)
                        {
                            SBCore.LogResult("金额不对", "扫呗支付类");
                        }
                        else
                        {
                            // The try covers only recording and invoicing. A non-numeric stored
                            // fee throws in the parsing above, outside this block.
                            try
                            {
                                //校验通过，应该根据 out_trade_no 查询订单和detail表，
                                //已经存在则更新，不存在则报错,然后返回给客户端付款成功，值得注意的是要已经查询询过了一次，如果上次处理成功过了，要判定交易成功
                                string Message;
                                // Item1 of the result is the update status, where 1 means the
                                // order was updated. Item2 is the bill id used for invoicing.
                                var succReturn = new DAL().SuccReturn(out_trade_no, transaction_id);
                                Message = succReturn.Item1.ToString();
                                SBCore.LogResult("TRADE_FINISHED执行用户支付trade_no:" + transaction_id + ",out_trade_no:" + out_trade_no + ",message:" + Message + ",billid:" + succReturn.Item2.ToString(), "扫呗支付类");
                                if (Message != "1")
                                {
                                    //或者是更新订单状态不成功，或者保存detail，有一个不成功，就说明状态不对
                                    SBCore.LogResult("TRADE_FINISHED:付款成功，修改" + out_trade_no + "订单未成功，错误代码为：" + Message + "请联系管理员！", "扫呗支付类");
                                    //保存失败日志不考虑成功与否
                                    if (!string.IsNullOrWhiteSpace(transaction_id))//通知时带下transaction_id，这时订单号可以回退操作，否则不退
                                    {
                                        // The separate payment log needs the channel transaction
                                        // id, so it is written only when transaction_id is
                                        // non-blank.
                                        var insertresult = new DAL().SaveOrder(out_trade_no, transaction_id, strSettleAmt);
                                        if (insertresult > 0)
                                        {
                                            SBCore.LogResult("订单支付日志，写入成功:" + insertresult, "扫呗支付类");

                                        }
                                        else
                                        {
                                            SBCore.LogResult("订单支付日志，写入失败:" + insertresult, "扫呗支付类");

                                        }
                                    }
                                }
                                //------------------------------------------处理开票------------------------------------
                                string IsUseEBill = ConfigHelper.GetValue("IsUseElectronicBill");
                                // Invoicing runs only when the setting is "0" and the order update
                                // succeeded.
                                if (IsUseEBill == "0" && Message == "1")
                                {
                                    string strUrl = ConfigHelper.GetValue("interfaceUrl");
                                    strUrl = strUrl + "/WJJTYS/InvoiceBill";
                                    string appKey = ConfigHelper.GetValue("appKey");
                                    int nBillId = succReturn.Item2;
                                    // The invoice service must return code and msg. On success it
                                    // must also return data.pBillNo and data.pBillCode. A missing
                                    // key or an unparsable response throws into the catch, which
                                    // replies "02" even though the order was already updated.
                                    var results = Newtonsoft.Json.Linq.JObject.Parse(UtilHelper.GetPostStr(strUrl, UtilHelper.ToJson(UtilHelper.GetPostData(appKey, nBillId))));
                                    SBCore.LogResult(results.ToString(), "扫呗支付类");

                                    int nStatus = Convert.ToInt32(results["code"]);//0是开票成功
                                    string strMsg = results["msg"].ToString();//返回描述
                                    if (nStatus == 0)
                                    {
                                        string strBillCode = results["data"]["pBillNo"].ToString() + "," + results["data"]["pBillCode"].ToString();
                                        SBCore.LogResult("strBillCode:" + strBillCode, "扫呗支付类");
                                        
                                        // The invoice is stored against the bill id as
                                        // "pBillNo,pBillCode".
                                        var backResult = new DAL().UpdateBillSuccReturn(succReturn.Item2.ToString(), strBillCode);
                                        SBCore.LogResult("开票成功响应状态:" + backResult.Item1.ToString() + ",相应消息:" + backResult.Item2.ToString(), "扫呗支付类");

                                    }
                                    else
                                    {
                                        SBCore.LogResult(strMsg, "扫呗支付类");
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                SBCore.LogResult("TRADE_FINISHED:" + ex.ToString(), "扫呗支付类");
                                // Any exception while recording or invoicing yields the "02"
                                // order-processing-failed reply.
                                Response.Write(@"{""return_code"":""02"",""return_msg"":""订单处理失败""}");
                                return;

                            }


                        }
                        // This success reply is reached both when the order was recorded and when
                        // the amounts did not match.
                        string result = @"{""return_code"":""01"",""return_msg"":""success""}";
                        Response.Write(result);
                    }
                    else
                    {
                        SBCore.LogResult("没收到成功通知:不操作:" + result_code, "扫呗支付类");
                        string result = @"{""return_code"":""02"",""return_msg"":""没收到成功通知""}";
                        Response.Write(result);
                    }
                }
                else
                {
                    SBCore.LogResult("验签失败", "扫呗支付类");
                    string result = @"{""return_code"":""02"",""return_msg"":""验签失败""}";
                    Response.Write(result);
                    return;
                }
            }
            else
            {//通信失败
                SBCore.LogResult("通信响应码失败:" + model_resp.return_msg, "扫呗支付类");
                // The reply echoes the provider's own return_msg as its message.
                string result = "{\"return_code\":\"02\",\"return_msg\":\"" + model_resp.return_msg + "\"}";
                Response.Write(result);
            }

        }
        else
        {
                // Non-POST requests are logged and answered with a "02" protocol error.
                SBCore.LogResult("协议错误", "扫呗支付类");
                string result = @"{""return_code"":""02"",""return_msg"":""提交协议错误""}";
                Response.Write(result);
                return;
        }
    }

        #endregion
}
