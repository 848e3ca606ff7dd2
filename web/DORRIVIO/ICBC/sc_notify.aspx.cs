/*
 * Handles ICBC's asynchronous payment notice. Page_Load rebuilds the signed text from the posted
 * form and checks it against the gateway public key. For a successful payment it routes the
 * merchant order to PayFee when the order exists in SCHOOL_SKFREE, and to AddMoney otherwise.
 * PayFee sets blnFailed when it throws, and Page_Load reads that flag afterwards to pick the
 * answer that WriteAnswer signs with the merchant private key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class DORRIVIO_ICBC_sc_notify : System.Web.UI.Page
{
    /// <summary>
    /// 记录支付时出错：应答失败，工行重发通知
    /// </summary>
    private bool blnFailed;

    /// <summary>
    /// 工行缴费、充值异步通知（API开放平台回调）：验签串为通知路径 + "?" + 除 sign 外按名排序的非空字段（k=v&amp;k=v），以工行网关公钥验签（sign_type RSA 为 SHA1WithRSA，RSA2 为 SHA256WithRSA）；
    /// biz_content 中 return_code 0 为支付成功，total_amt 为分，out_trade_no 为商户订单号（缴费订单或充值单），order_id 为工行订单号。应答为商户私钥签名的 response_biz_content
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The ordinal comparer sorts keys by character code. sign is skipped and empty values are
        // dropped, so a=1, b=(empty), c=2 becomes path?a=1&c=2.
        SortedDictionary<string, string> fields = new SortedDictionary<string, string>(StringComparer.Ordinal);
        foreach (string key in Request.Form.AllKeys)
        {
            if (key != "sign" && !string.IsNullOrEmpty(Request.Form[key]))
                fields[key] = Request.Form[key];
        }
        string strSignData = Request.Path + "?" + string.Join("&", fields.Select(f => f.Key + "=" + f.Value));
        string strBizContent = Request.Form["biz_content"];
        string strSign = Request.Form["sign"];
        IcbcCore.LogResult("异步通知验签串:" + strSignData, "工行充值类");
        // A missing biz_content or sign, or a failed check, is answered with -1 and an empty
        // msg_id before anything is parsed or booked. sign_type "RSA" selects SHA1, and any other
        // value selects SHA256.
        if (string.IsNullOrWhiteSpace(strBizContent) || string.IsNullOrWhiteSpace(strSign)
            || !GalleVio.RsaUtils.verfySign(IcbcCore.GetValue("icbc_public_key"), strSign, strSignData, Request.Form["sign_type"] == "RSA" ? "SHA1" : "SHA256", "UTF-8"))
        {
            IcbcCore.LogResult("验签失败", "工行充值类");
            WriteAnswer(-1, "icbc sign not pass", "");
            return;
        }
        JObject biz = JObject.Parse(strBizContent);
        // Only return_code "0" books anything; any other code books nothing and still falls
        // through to a success answer.
        if ((string)biz["return_code"] == "0")
        {
            //缴费订单（SCHOOL_SKFREE）标记已支付，其余为充值
            if (!string.IsNullOrEmpty(new DAL().GetFieldByWhere("ID", "SCHOOL_SKFREE", "MARKETBH", (string)biz["out_trade_no"])))
                PayFee((string)biz["out_trade_no"], (string)biz["order_id"], (string)biz["total_amt"], "工行缴费类");
            else
                AddMoney((string)biz["total_amt"], (string)biz["out_trade_no"], (string)biz["order_id"], "工行充值类");
        }
        // A recorded handler error yields -1 so that ICBC resends; otherwise the answer is 0 with
        // the notice's msg_id.
        if (blnFailed)
            WriteAnswer(-1, "fail", (string)biz["msg_id"]);
        else
            WriteAnswer(0, "success", (string)biz["msg_id"]);
    }

    /// <summary>
    /// 缴费订单支付成功：标记订单已支付，未成功时记下工行订单号
    /// </summary>
    private void PayFee(string strTxnOrderId, string strRespTxnSsn, string strSettleAmt, string ptName)
    {
        try
        {
            Tuple<int, int, string, string> succreturn = new DAL().SuccReturn(strTxnOrderId, strRespTxnSsn);
            IcbcCore.LogResult("TRADE_FINISHED执行用户支付strRespTxnSsn:" + strRespTxnSsn + ",out_trade_no:" + strTxnOrderId + ",message:" + succreturn.Item1 + ",billid:" + succreturn.Item2, ptName);
            // Item1 of 1 means the order was marked paid. When it is not 1 but ICBC gave an order
            // number, SaveOrder keeps that number and the amount in hundredths converted back:
            // total_amt 12345 becomes "123.45".
            if (succreturn.Item1 != 1 && !string.IsNullOrWhiteSpace(strRespTxnSsn))
            {
                IcbcCore.LogResult("TRADE_FINISHED:付款成功，修改" + strTxnOrderId + "订单未成功，错误代码为：" + succreturn.Item1 + "请联系管理员！", ptName);
                new DAL().SaveOrder(strTxnOrderId, strRespTxnSsn, (decimal.Parse(strSettleAmt) / 100).ToString("0.00"));
            }
        }
        catch (Exception xe)
        {
            IcbcCore.LogResult("TRADE_FINISHED:" + xe.Message, ptName);
            // The error is swallowed so that Page_Load still answers, but with -1.
            blnFailed = true;
        }
    }

    /// <summary>
    /// 应答：{"response_biz_content":{…},"sign_type":"RSA2","sign":…}，签名串为 "response_biz_content":{…},"sign_type":"RSA2"
    /// </summary>
    private void WriteAnswer(int returnCode, string returnMsg, string msgId)
    {
        // The signed text is exactly the body between the outer braces, before sign. The anonymous
        // type serializes compactly in declaration order, for example
        // "response_biz_content":{"return_code":0,"return_msg":"success","msg_id":"m1"},"sign_type":"RSA2",
        // so any change in layout must keep both strings identical.
        string strSigned = "\"response_biz_content\":" + JsonConvert.SerializeObject(new { return_code = returnCode, return_msg = returnMsg, msg_id = msgId }) + ",\"sign_type\":\"RSA2\"";
        Response.ContentType = "application/json";
        Response.Write("{" + strSigned + ",\"sign\":\"" + GalleVio.RsaUtils.sign(IcbcCore.GetValue("icbc_private_key"), strSigned, "SHA256") + "\"}");
    }
}
