/*
 * Handles the bank's asynchronous payment notice posted to this page. Page_Load copies every form
 * field into a key-sorted dictionary through GetRequestPost, builds a verification string from it
 * through CdBankCore, and checks the posted signature against the configured public key. For a
 * verified notice with response code 0000, it compares the stored order amount, multiplied by 100,
 * with settleAmt. On a match it records the payment through DAL and, if configured, requests an
 * electronic invoice from a remote service and stores the bill numbers. The text written to the
 * response ("200", "fail" or a no-parameters message) is the only reply the caller gets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using DataAccess;
using System.Security.Cryptography;

/// <summary>
/// 异步通知
/// </summary>
public partial class DORRIVIO_Bank_cd_notify_url : System.Web.UI.Page
{
    /// <summary>
    /// 支付回调
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The same dictionary is logged, filtered and signed, while the individual fields below
        // are read again straight from Request.Form.
        var sArray = GetRequestPost();

        string strTest = "";
        foreach (var t in sArray)
        {
            strTest += t.Key + ":" + t.Value + ",";
        }
        CdBankCore.LogResult("strTest:" + strTest, "银行类");

        if (sArray.Count > 0)//判断是否有带返回参数
        {
            string strRespCode = Request.Form["respCode"];
            string strRespMsg = Request.Form["respMsg"];
            string strSignMethod = Request.Form["signMethod"];
            string strCertId = Request.Form["certId"];
            string strSignAture = Request.Form["signAture"];
            string strTxnOrderId = Request.Form["txnOrderId"];
            string strTxnOrderTime = Request.Form["txnOrderTime"];
            string strRespTxnSsn = Request.Form["respTxnSsn"];
            string strRespTxnTime = Request.Form["respTxnTime"];
            string strSettleAmt = Request.Form["settleAmt"];
            string strSettleCcyType = Request.Form["settleCcyType"];
            string strSettleDate = Request.Form["settleDate"];
            string strPayOrderNo = Request.Form["payOrderNo"];

            
            Dictionary<string, string> sPara = new Dictionary<string, string>();
            // CreateLinkString builds the string to verify from the dictionary FilterPara returns,
            // not from sArray.
            sPara = CdBankCore.FilterPara(sArray);
            CdBankCore.LogResult("sParaTemp:" + sPara.ToString(), "银行类");//记录过滤过空白参数的值
            string strPreDataReturn = CdBankCore.CreateLinkString(sPara);//签名验证串
            CdBankCore.LogResult("strPreDataReturn:" + strPreDataReturn, "银行类");//记录签名验证串

            #region 读取IIS配置文件中的内容
            string strPublickey = ConfigHelper.GetValue("cd_public_key");
            #endregion

            // Only a true result lets the handler touch any order; strPreDataReturn is rebuilt
            // locally, so a string differing from the one the sender signed fails verification.
            bool isVerify = RSAFromPkcs8.VerifyDataRSAHex1(strSignAture, strPreDataReturn, strPublickey, "utf-8");
            CdBankCore.LogResult("回调验签:" + isVerify, "银行类");

            CdBankCore.LogResult(isVerify.ToString(), "银行类");
            if (isVerify)
            {
                // Only respCode 0000 is handled as a paid notice; any other code is logged and
                // still answered 200 below.
                if (strRespCode == "0000")
                {
                    #region 支付成功

                    // 获取商户系统订单的“支付金额”
                    string strActual_Fee = new DAL().GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", strTxnOrderId);
                    CdBankCore.LogResult("异步通知订单支付成功返回记录：订单号strTxnOrderId:" + strTxnOrderId + ",交易单号strRespTxnSsn:" + strRespTxnSsn + ",金额strSettleAmt:" + strSettleAmt, "银行类");
                    // A blank amount means no matching order was found, and the notice is only
                    // logged.
                    if (string.IsNullOrWhiteSpace(strActual_Fee))
                    {
                        CdBankCore.LogResult("异步通知订单strTxnOrderId:" + strTxnOrderId + "不存在" + "strActual_Fee:" + strActual_Fee, "银行类");
                    }
                    else
                    {
                        // A non-numeric stored amount throws here, outside the try below, so this
                        // method writes no reply text.
                        decimal Actual_Fee = decimal.Parse(strActual_Fee);//获取订单金额
                        decimal actualFees = Actual_Fee * 100;

                        string sActurefees = actualFees.ToString();
                        // The comparison is an exact string match: 12.5 gives 1250.0, which rounds
                        // to "1250"; settleAmt must then be exactly "1250", not "1250.00".
                        // decimal.Round rounds to even, so 12.345 gives 1234.500 and becomes
                        // "1234".
                        string strActualFees = decimal.Round(decimal.Parse(sActurefees), 0).ToString();
                        CdBankCore.LogResult("strActualFees:" + strActualFees, "银行类");
                        if (strActualFees == strSettleAmt)//判断金额是否一级
                        {
                            try
                            {

                                #region 修改订单信息
                                // SuccReturn takes the order id and the bank's transaction number.
                                // Item1 equal to 1 counts as success, and Item2 is later sent as
                                // the payer ID and used to store bill numbers.
                                Tuple<int, int, string, string> tp = new DAL().SuccReturn(strTxnOrderId, strRespTxnSsn); //修改订单信息
                                CdBankCore.LogResult("TRADE_FINISHED执行用户支付trade_no:" + strRespTxnSsn + ",out_trade_no:" + strTxnOrderId + ",message:" + tp.Item1.ToString() + ",billid:" + tp.Item2.ToString(), "银行类");

                                if (tp.Item1 != 1)//判断订单是否返回成功
                                {
                                    CdBankCore.LogResult("TRADE_FINISHED:付款成功，修改" + strTxnOrderId + "订单未成功，错误代码为：" + tp.Item1 + "请联系管理员！", "银行类");
                                    // When the update did not succeed, SaveOrder still records the
                                    // bank's transaction if a transaction number was sent; the
                                    // invoice block below is then skipped because Item1 is not 1.
                                    if (!string.IsNullOrWhiteSpace(strRespTxnSsn))
                                    {
                                        int saveOrder = new DAL().SaveOrder(strTxnOrderId, strRespTxnSsn, strSettleAmt);
                                        if (saveOrder > 0)//订单支付日志
                                        {
                                            CdBankCore.LogResult("订单支付日志，写入成功:" + saveOrder, "银行类");
                                        }
                                        else
                                        {
                                            CdBankCore.LogResult("订单支付日志，写入失败:" + saveOrder, "银行类");
                                        }
                                    }
                                }

                                #region 是否使用电子票
                                //是否使用电子票
                                string IsUseElectronicBill = ConfigHelper.GetValue("IsUseElectronicBill");
                                // Invoicing runs when the setting is "0", after the order update,
                                // and only when SuccReturn marked the order paid; tp.Item2 is sent
                                // as the payer ID.
                                if (IsUseElectronicBill == "0" && tp.Item1 == 1)
                                {
                                    string interfaceUrl = ConfigHelper.GetValue("interfaceUrl");
                                    string pUrl = interfaceUrl + "/WJJTYS/InvoiceBill";
                                    string appKey = ConfigHelper.GetValue("appKey");


                                    int pID = tp.Item2;//appKey,pID支付人ID
                                    #region 调用电子票
                                    // Posts the JSON of GetPostData(appKey, pID) to interfaceUrl
                                    // plus /WJJTYS/InvoiceBill and keeps the raw response text.
                                    string ticket = UtilHelper.GetPostStr(pUrl, UtilHelper.ToJson(UtilHelper.GetPostData(appKey, pID)));
                                    #endregion
                                    // A response that is not JSON, or lacks "code", "msg" or
                                    // "data", throws here and is caught below, so the order update
                                    // above stays in place, no invoice number is stored and the
                                    // notice is answered "fail".
                                    JObject jsonMessage = JObject.Parse(ticket);
                                    CdBankCore.LogResult(jsonMessage.ToString(), "银行类");
                                    int code = System.Convert.ToInt32(jsonMessage["code"]);
                                    string msg = jsonMessage["msg"].ToString();
                                    // Any code other than 0 only logs msg, and the notice is still
                                    // answered 200.
                                    if (code == 0)
                                    {
                                        // pBillNo and pBillCode are joined by a comma, e.g.
                                        // "A1,B2", and saved against tp.Item2.
                                        string strBillCode = jsonMessage["data"]["pBillNo"].ToString() + "," + jsonMessage["data"]["pBillCode"].ToString();
                                        CdBankCore.LogResult("strBillCode:" + strBillCode, "银行类");
                                        //更新开票状态、开票电子票票号、代码
                                        Tuple<int, string> updateBillSucc = new DAL().UpdateBillSuccReturn(tp.Item2.ToString(), strBillCode);
                                        CdBankCore.LogResult("开票成功响应状态:" + updateBillSucc.Item1.ToString() + ",相应消息:" + updateBillSucc.Item2.ToString(), "银行类");
                                    }
                                    else
                                    {
                                        CdBankCore.LogResult(msg, "银行类");
                                    }
                                }
                                #endregion
                                CdBankCore.LogResult("TRADE_FINISHED执行用户支付message:" + tp.Item1.ToString() + ",billid:" + tp.Item2.ToString(), "银行类");

                                #endregion
                            }
                            catch (Exception exp)
                            {
                                CdBankCore.LogResult("TRADE_FINISHED:" + exp.ToString(), "银行类");
                                // Any exception from the order update, the invoice call or reading
                                // its JSON ends with fail instead of 200.
                                Response.Write("fail");
                                return;
                            }
                        }
                        else
                        {
                            // A mismatch updates nothing and falls through to the 200 reply.
                            CdBankCore.LogResult("金额不对", "银行类");
                        }


                        #endregion
                    }
                }
                else
                {//不是支付成功的通知
                    CdBankCore.LogResult("其它没收到成功通知:不操作", "银行类");
                }
                // "200" is written for every verified notice, whether or not the order was
                // updated, so the bank gets the same reply for paid, unpaid, unknown-order and
                // amount-mismatch cases; only an exception while recording it answers "fail".
                Response.Write("200");
                return;
            }
            else
            {//验证失败
                CdBankCore.LogResult("验证失败", "银行类");
                // An unverified notice changes nothing.
                Response.Write("fail");
            }
        }
        else
        {
            CdBankCore.LogResult("无通知参数", "银行类");
            // An empty post skips verification and gets this message text instead of fail or 200.
            Response.Write("无通知参数");
        }

    }

    //初始化FORM的所有参数
    public SortedDictionary<string, string> GetRequestPost()
    {
        int i = 0;
        // Keys are ordered by the default string comparer, so enumeration gives fields sorted by
        // name whatever order they were posted in.
        SortedDictionary<string, string> sArray = new SortedDictionary<string, string>();
        System.Collections.Specialized.NameValueCollection coll;
        //Load Form variables into NameValueCollection variable.
        coll = Request.Form;

        // Get names of all forms into a string array.
        String[] requestItem = coll.AllKeys;
        for (i = 0; i < requestItem.Length; i++)
        {
            // Request.Form merges repeated fields under one key with comma-joined values, so Add
            // sees each name once.
            sArray.Add(requestItem[i], Request.Form[requestItem[i]]);
        }

        return sArray;
    }


}
