/*
 * Records a bank payment notice against its order. The settled amount is divided by 100 and
 * rounded. DAL.SuccReturnCanteen then marks the order paid and returns a status and a serial
 * number. When the status is not 1, the payment is written to a separate record through SaveOrder.
 * If the config value jj_IsUseAddMoney is "0", the serial is posted on to a recharge endpoint.
 * Exceptions inside the try are logged and set blnFailed.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using sdk_cop;
using Utility;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web.SessionState;

public partial class DORRIVIO_ICBC_sc_notify : System.Web.UI.Page
{
    /// <summary>
    /// 支付成功后的回调
    /// </summary>
    private void AddMoney(string strSettleAmt, string strTxnOrderId, string strRespTxnSsn, string ptName)
    {
        IcbcCore.LogResult("进入回调充值", ptName);
        // This parse sits outside the try, so a non-numeric amount throws out of AddMoney instead
        // of setting blnFailed.
        decimal totol_fee = decimal.Parse(strSettleAmt);

        // The amount arrives in hundredths, so "1234" becomes 12.34.
        decimal retureTotol_fee = totol_fee / 100;
        //实际总支付金额
        string strWxPayMoney1 = retureTotol_fee.ToString();

        // Round-trips through a string and rounds to two places, so "1234.56" cents gives "12.35"
        // (banker's rounding on exact halves: 12.345 becomes 12.34).
        string strWxActualFees = decimal.Round(decimal.Parse(strWxPayMoney1), 2).ToString();
        IcbcCore.LogResult("strWxActualFees:" + strWxActualFees, ptName);


        try
        {
            DAL dal = new DAL();
            Tuple<int, string> result_set = dal.SuccReturnCanteen(strTxnOrderId, strWxActualFees, strRespTxnSsn);
            int iReture_State = result_set.Item1;
            string strRetureLSH = result_set.Item2;
            IcbcCore.LogResult("TRADE_FINISHED执行用户支付strRespTxnSsn:" + strRespTxnSsn + ",out_trade_no:" + strTxnOrderId + ",message:" + iReture_State + ",strRetureLSH:" + strRetureLSH, ptName);
            // Any status other than 1 means the order update did not succeed.
            if (iReture_State != 1)
            {
                IcbcCore.LogResult("TRADE_FINISHED:付款成功，处理" + strTxnOrderId + "订单状态失败，错误状态代码为：" + iReture_State + "请联系管理员！", ptName);
                //支付记录入库
                if (!string.IsNullOrWhiteSpace(strRespTxnSsn))
                {
                    // A result above zero is logged as a successful write.
                    int j = new DAL().SaveOrder(strTxnOrderId, strRespTxnSsn, strWxActualFees);
                    if (j > 0)
                        IcbcCore.LogResult("订单支付日志，写入成功:" + j, ptName);
                    else
                        IcbcCore.LogResult("订单支付日志，写入失败:" + j, ptName);
                }
            }
            //江西通支付回调
            string iJXTFlag = ConfigHelper.GetValue("jj_IsUseAddMoney");
            // This step runs whatever the status was, using the serial SuccReturnCanteen returned.
            if (iJXTFlag == "0")
            {
                string interfaceUrl = ConfigHelper.GetValue("jj_interfaceUrl");
                interfaceUrl += "/JXT/Recharge";
                string appKey = ConfigHelper.GetValue("jj_appKey");
                // JObject.Parse throws if the reply is not JSON, and the catch below handles that.
                JObject jobj = JObject.Parse(UtilHelper.GetPostStr(interfaceUrl, UtilHelper.ToJson(UtilHelper.GetPostAddMoneyData(appKey, strRetureLSH))));
                IcbcCore.LogResult("充值回调返回：" + jobj.ToString(), ptName);

            }

            IcbcCore.LogResult("TRADE_FINISHED执行用户支付iReture_State:" + iReture_State + ",strRetureLSH:" + strRetureLSH, ptName);


        }
        catch (Exception xe)
        {
            // Every failure, including the forwarding call or bad JSON from it, is logged here
            // and answered as a failure, so ICBC sends the notice again.
            IcbcCore.LogResult("TRADE_FINISHED:" + xe.Message, ptName);
            blnFailed = true;
        }

    }
}
