/*
 * Creates a payment order from the form and redirects to the chosen bank's payment page. pt
 * selects a canteen top-up (1), a period payment (2) or a fee bill (any other value), and bank
 * selects the page from one of two tables. The order row's MARKETBH and amount go into the pay
 * page's query, together with any order data that GetDataStr gets from the bank's own order
 * service. Refusals and order failures alert and return to the list page that matches pt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using PelmeNia;
using SBPayApi;
using Utility;

/// <summary>
/// 下单：缴费单(pt 0)、按期间缴费(pt 2)、饭卡充值(pt 1)，再转到所选银行的支付页
/// </summary>
public class Phone_StudentPay_PayOrder : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// 各银行的缴费支付页
    /// </summary>
    private static readonly Dictionary<string, string> FeePages = new Dictionary<string, string>
    {
        { "CcbBank", "/DORRIVIO/Ccb/cardPay.aspx" },
        { "ICBC", "/DORRIVIO/ICBC/pay.aspx" },
        { "SCICBC", "/DORRIVIO/ICBC/sc_pay.aspx" },
        { "GalleVio", "/DORRIVIO/GalleVio/pay.aspx" },
        { "GalleNixBank", "/DORRIVIO/GalleNix/pay.aspx" },
        { "PelmeNia", "/DORRIVIO/PelmeNia/pay.aspx" },
        { "SBPay", "/DORRIVIO/SBPay/pay.aspx" },
        { "WelraRexBank", "/DORRIVIO/WelraRex/welrarex_pay.aspx" },
        { "XZRcuBank", "/CashierPaymentPage.aspx" }
    };

    /// <summary>
    /// 各银行的充值支付页
    /// </summary>
    private static readonly Dictionary<string, string> TopUpPages = new Dictionary<string, string>
    {
        { "ICBC", "/DORRIVIO/ICBC/pay.aspx" },
        { "SCICBC", "/DORRIVIO/ICBC/sc_pay.aspx" },
        { "Bank", "/DORRIVIO/Bank/cd_bank_addmoney_pay.aspx" }
    };

    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["oi"];
        string safemode = ConfigHelper.GetValue("IsSafeModeUse");
        safemode = string.IsNullOrWhiteSpace(safemode) ? "0" : safemode;
        if (safemode == "0" && SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }
        // An empty oi skips the lookup and leads to the redirect below.
        string strZcID = string.IsNullOrWhiteSpace(strOpenID) ? "" : new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
        if (string.IsNullOrWhiteSpace(strZcID))
        {
            Response.Redirect("/Phone/Default.aspx");
        }

        string pt = Request.Form["pt"] ?? "0";
        string strTerm = Request.Form["term"];
        string strBank = Request.Form["bank"] ?? "";
        string strOi = HttpUtility.UrlEncode(strOpenID);
        // Missing pt defaults to "0", the fee bill. The return page is AddMoney for 1, TermList
        // for 2, and PayFeeList with the term otherwise.
        string backUrl = pt == "1" ? "../Recharge/AddMoney.aspx?oi=" + strOi : pt == "2" ? "TermList.aspx?oi=" + strOi
            : "PayFeeList.aspx?oi=" + strOi + "&term=" + HttpUtility.UrlEncode(strTerm);

        string payPage;
        // A bank is enabled only when config Is{bank}Use is exactly "0", for example IsSCICBCUse.
        // With no bank posted the key becomes IsUse, and a refusal then shows MsgPay instead.
        if (ConfigHelper.GetValue("Is" + strBank + "Use") != "0")
        {
            Tools.WriteAlertAndRedict(strBank == "" ? ConfigHelper.GetValue("MsgPay") : "该支付方式未开通", backUrl, this);
            return;
        }
        // Top-ups accept only ICBC, SCICBC and Bank; other enabled banks are refused here.
        if (!(pt == "1" ? TopUpPages : FeePages).TryGetValue(strBank, out payPage))
        {
            Tools.WriteAlertAndRedict("该支付方式不支持此项缴费", backUrl, this);
            return;
        }

        string strFeeType = ConfigHelper.GetValue("FeeNameSet");
        DataTable dt;
        try
        {
            if (pt == "1")
            {
                dt = new DAL().AddCanteenPayFee(strZcID, (Request.Form["money"] ?? "").Trim(), strBank);
            }
            else if (pt == "2")
            {
                dt = new DAL().AddTermPayFee(strZcID, strTerm, strBank);
            }
            else
            {
                // Each checked fid carries its amount in fmoney{fid}. Ids 5 and 7 with fmoney5=100
                // and fmoney7=50 send "5,7" and "100,50" in matching order.
                string[] ids = Request.Form.GetValues("fid") ?? new string[0];
                string strMoney = string.Join(",", ids.Select(id => Request.Form["fmoney" + id]));
                dt = new DAL().AddPayFee(strZcID, strTerm, strFeeType, strBank, string.Join(",", ids), strMoney, "3");
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
            Tools.WriteAlertAndRedict("下单失败，请返回重试", backUrl, this);
            return;
        }
        // message must be 1. Otherwise messageerr from the same row is shown, or a generic text
        // when no row came back.
        if (dt == null || dt.Rows.Count == 0 || Convert.ToInt32(dt.Rows[0]["message"]) != 1)
        {
            Tools.WriteAlertAndRedict(dt != null && dt.Rows.Count > 0 ? dt.Rows[0]["messageerr"].ToString() : "下单失败，请返回重试", backUrl, this);
            return;
        }

        string feiid = dt.Rows[0]["MARKETBH"].ToString();
        // Top-up rows hold the amount in FMONEY, and fee and period rows in FDEBITTOTAL. It is
        // passed on with two decimals.
        decimal total = Convert.ToDecimal(dt.Rows[0][pt == "1" ? "FMONEY" : "FDEBITTOTAL"]);
        string strTotal = total.ToString("0.00");
        CCLog.Error("下单：学生strZcID:" + strZcID + ",订单号:" + feiid + ",金额:" + strTotal + ",支付方式:" + strBank);

        string dataStr = string.Empty;
        try
        {
            // A failing bank order service is only logged, and the redirect still happens without
            // dataStr.
            dataStr = GetDataStr(strBank, feiid, total, strOpenID, strFeeType);
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        string strPt = pt == "1" ? "1" : "0";
        // ICBC also gets pt and fITEMTYPE=3, and SCICBC gets only pt (1 for top-ups, else 0).
        // dataStr is appended URL-encoded only when it is non-empty.
        string url = payPage + "?openid=" + strOi + "&feiid=" + feiid + "&total_fee=" + strTotal
            + (strBank == "ICBC" ? "&pt=" + strPt + "&fITEMTYPE=3" : strBank == "SCICBC" ? "&pt=" + strPt : "")
            + (string.IsNullOrEmpty(dataStr) ? "" : "&dataStr=" + HttpUtility.UrlEncode(dataStr));
        Response.Redirect(url);
    }

    /// <summary>
    /// 银行自身下单接口所给的支付数据；无下单接口的银行为空
    /// </summary>
    private string GetDataStr(string strBank, string feiid, decimal total, string strOpenID, string strFeeType)
    {
        string domainUrl = ConfigHelper.GetValue("DomainUrl");
        // The amount in hundredths uses banker's rounding: 12.345 becomes 1234.5, which rounds to
        // 1234.
        string fen = decimal.Round(total * 100, 0).ToString();
        if (strBank == "PelmeNia")
        {
            Dictionary<string, object> result = new TFWxPayService().Order(total.ToString("0.00"), feiid, strFeeType, strFeeType, Request.UserHostAddress,
                strOpenID, domainUrl + "DORRIVIO/PelmeNia/notify.aspx", domainUrl + "Phone/Default.aspx", "", "3", "[]");
            // PelmeNia receives the two-decimal amount, and only transactionId is taken from its
            // result.
            return result["transactionId"].ToString();
        }
        if (strBank == "SBPay")
        {
            return JsonConvert.SerializeObject(new SBWxPayService().AddOrder(fen, feiid, strFeeType, strOpenID, domainUrl + "DORRIVIO/SBPay/notify.aspx", Request.UserHostAddress));
        }
        if (strBank == "WelraRexBank")
        {
            WelraRexApi.Body body = new WelraRexApi.Body
            {
                version = "1.0",
                orderNumber = feiid,
                orderAmt = fen,
                payAmt = fen,
                subject = strFeeType,
                channel = "21",
                openId = strOpenID,
                customerIp = Request.UserHostAddress,
                orderSendTime = DateTime.Now.ToString("yyyyMMdd"),
                frontEndUrl = domainUrl + "Phone/Default.aspx"
            };
            // Null members are left out of the JSON. orderSendTime holds the current date as
            // yyyyMMdd.
            return JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
        // Banks not handled above get an empty string, so no dataStr is added to the pay URL.
        return string.Empty;
    }
}
