/*
 * Handles the bank's recharge notification, which is posted to this page. Page_Load gathers every
 * form field through GetRequestPost and logs them. It then rebuilds the signed string with
 * CdBankCore.FilterPara and CreateLinkString and checks the signAture field against the branch
 * public key held in configuration. On a valid signature with respCode "0000", it converts
 * settleAmt to a two-decimal amount and records it through DAL.SuccReturnCanteen, and when
 * configured it also posts a recharge to the JXT interface. The reply body is "200", "fail" or the
 * no-parameters message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using CDBankApi;
using Utility;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;
using DataAccess;

public partial class DORRIVIO_Bank_cd_addmoney_notify_url : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        CdBankCore.LogResult("进入回调充值", "银行类");
        // Keys come back ordered by the sorted dictionary's default string comparer, and this same
        // dictionary feeds both the log line and the signature string.
        SortedDictionary<string, string> dicPost = GetRequestPost();

        // The "key:value," text is built only for logging; it plays no part in verification.
        string strTest = "";
        foreach (KeyValuePair<string, string> temp in dicPost)
        {
            strTest = strTest + temp.Key + ":" + temp.Value + ",";
        }
        CdBankCore.LogResult("strTest:" + strTest, "银行类");

        // A post with no form fields, such as a plain GET, skips all processing and gets the
        // no-parameters reply.
        if (dicPost.Count > 0)//判断是否有带返回参数
        {
            // Each field is read straight from the form, so a field the bank did not send is null
            // here.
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

            Dictionary<string, string> sParaTemp = new Dictionary<string, string>();//待签名数据
            // The empty dictionary created on the line above is replaced at once by FilterPara's
            // result.
            sParaTemp = CdBankCore.FilterPara(dicPost);

            CdBankCore.LogResult("sParaTemp:" + sParaTemp.ToString(), "银行类");
            string strPreDataReturn = CdBankCore.CreateLinkString(sParaTemp);//处理带验签数据
            CdBankCore.LogResult("strPreDataReturn:" + strPreDataReturn, "银行类");
            //获取验签
            //获取分行公钥，进行验签
            string cd_public_key = ConfigHelper.GetValue("cd_public_key");
            // The check runs over the string rebuilt from the filtered parameters, not over the
            // raw body, so the order and filtering of fields must match what the bank signed.
            bool cd_YanQianSign = RSAFromPkcs8.VerifyDataRSAHex1(strSignAture, strPreDataReturn, cd_public_key, "utf-8");
            CdBankCore.LogResult("回调验签:" + cd_YanQianSign.ToString(), "银行类");

            CdBankCore.LogResult(cd_YanQianSign.ToString(), "银行类");
            if (cd_YanQianSign)
            {
                // Only "0000" counts as a successful payment; any other code is logged and still
                // answered "200".
                if (strRespCode == "0000")
                {
                    // settleAmt is in hundredths, e.g. "1234" becomes 12.34; this parse runs
                    // before the try, so a missing or non-numeric value throws out of Page_Load
                    // instead of writing "fail".
                    decimal bigsettleAmt = decimal.Parse(strSettleAmt);
                    decimal div = bigsettleAmt / 100;

                    string ActualFees = div.ToString();
                    // Rounding to two places only changes the value when settleAmt itself has
                    // decimals, e.g. "12.345" gives 0.12345, which becomes 0.12.
                    string strWxActualFees = Decimal.Round(decimal.Parse(ActualFees), 2).ToString();
                    CdBankCore.LogResult("strWxActualFees:" + strWxActualFees, "银行类");
                    // Any exception here, including a failed home-school call, is logged and
                    // answered "fail", so the bank sends the notice again.
                    try
                    {
                        DAL dal = new DAL();
                        // Item1 is the result state, where 1 is treated as success, and Item2 is
                        // the serial later sent to the JXT interface.
                        Tuple<int, string> ActivationState = dal.SuccReturnCanteen(strTxnOrderId, strWxActualFees, strRespTxnSsn);
                        int iReture_State = ActivationState.Item1;
                        string strRetureLSH = ActivationState.Item2;
                        CdBankCore.LogResult("TRADE_FINISHED执行用户支付strRespTxnSsn:" + strRespTxnSsn + ",out_trade_no:" + strTxnOrderId + ",message:" + iReture_State.ToString() + ",strRetureLSH:" + strRetureLSH, "银行类");
                        if (iReture_State != 1)
                        {
                            CdBankCore.LogResult("TRADE_FINISHED:付款成功，处理" + strTxnOrderId + "订单状态失败，错误状态代码为：" + iReture_State + "请联系管理员！", "银行类");

                            #region 保存交易流水

                            // The bank serial is saved only when one was sent; a blank respTxnSsn
                            // leaves the failed order without a log row.
                            if (!string.IsNullOrWhiteSpace(strRespTxnSsn))
                            {
                                int ireture = dal.SaveOrder(strTxnOrderId, strRespTxnSsn, strWxActualFees);
                                if (ireture > 0)
                                {
                                    CdBankCore.LogResult("订单支付日志，写入成功:" + ireture + "", "银行类");
                                }
                                else
                                {
                                    CdBankCore.LogResult("订单支付日志，写入失败:" + ireture + "", "银行类");
                                }
                            }
                            #endregion
                        }

                        // The recharge post runs whenever this setting is "0", whatever state
                        // SuccReturnCanteen returned.
                        string jj_IsUseAddMoney = ConfigHelper.GetValue("jj_IsUseAddMoney");
                        if (jj_IsUseAddMoney == "0")
                        {
                            string interfaceUrl = ConfigHelper.GetValue("jj_interfaceUrl");
                            interfaceUrl += "/JXT/Recharge";
                            string appKey = ConfigHelper.GetValue("jj_appKey");
                            // The reply is parsed as JSON, so a non-JSON answer throws and the
                            // catch below writes "fail".
                            JObject result = JObject.Parse(UtilHelper.GetPostStr(interfaceUrl, UtilHelper.ToJson(UtilHelper.GetPostAddMoneyData(appKey, strRetureLSH))));
                            CdBankCore.LogResult("家校通回调返回：" + result.ToString(), "银行类");
                        }

                        CdBankCore.LogResult("TRADE_FINISHED执行用户支付iReture_State:" + iReture_State.ToString() + ",strRetureLSH:" + strRetureLSH, "银行类");
                    }
                    catch (Exception ex)
                    {
                        CdBankCore.LogResult("TRADE_FINISHED:" + ex.ToString(), "银行类");
                        Response.Write("fail");
                        return;
                    }
                }
                else
                {
                    CdBankCore.LogResult("其它没收到成功通知:不操作", "银行类");

                }

                // "200" is written for every signed notification, including non-success codes, so
                // the reply does not show whether the order was updated; only an exception while
                // recording it answers "fail".
                Response.Write("200");
            }
            else
            {
                CdBankCore.LogResult("验证失败", "银行类");

                Response.Write("fail");
            }



        }
        else
        {
            CdBankCore.LogResult("无通知参数", "银行类");

            Response.Write("无通知参数");
        }
    }


    /// <summary>
    /// 获取Post传递的所有参数
    /// </summary>
    /// <returns></returns>
    public SortedDictionary<string, string> GetRequestPost()
    {
        // All form fields are copied; NameValueCollection joins repeated values of one key with
        // commas.
        int i = 0;
        SortedDictionary<string, string> sArray = new SortedDictionary<string, string>();
        NameValueCollection coll;

        //Load Form variables into NameValueCollection variable.
        coll = Request.Form;

        // Get names of all forms into a string array.
        String[] requestarr = coll.AllKeys;
        for (i = 0; i < requestarr.Length; i++)
        {
            // Add throws on a null key, such as a form entry with no name, which breaks the whole
            // notification before any check.
            sArray.Add(requestarr[i], Request.Form[requestarr[i]]);
        }

        return sArray;
    }
}
