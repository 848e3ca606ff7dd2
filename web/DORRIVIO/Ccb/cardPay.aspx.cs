/*
 * Starts a payment order for the user in the query string. It reads the openid, order id and
 * amount. When safe mode is off, it sends the user away unless the openid matches the session
 * user. It then passes the amount to CcbLongPayService.CreateOrder, together with configured
 * callback URLs and the client IP. The returned URL is kept in PayApiUrl, and the page writes a
 * status line, hiding the submit button on bad parameters or a failed order.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CcbBank;
using Utility;

/// <summary>
/// 建行龙支付
/// </summary>
public class DORRIVIO_Ccb_cardPay : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Button submit;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    protected string strOpenID = string.Empty;

    /// <summary>
    /// The value lives in HttpContext.Current.Items, so it lasts only for the current request, even
    /// though the property is static.
    /// </summary>
    public static string PayApiUrl { get { return System.Web.HttpContext.Current.Items["PayApiUrl"] as string; } set { System.Web.HttpContext.Current.Items["PayApiUrl"] = value; } }

    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["openid"];

        string sessionOpenId = SessionUtil.GetCurrentUser();
        string action = "/phone/default.aspx";

        string safemode = ConfigHelper.GetValue("IsSafeModeUse");
        // A missing or blank setting becomes "0", which turns the openid check below on.
        safemode = (!string.IsNullOrWhiteSpace(safemode)) ? safemode : "0";

        if (safemode == "0")
        {
            if (sessionOpenId != strOpenID)
            {
                // Response.Redirect(string) ends the response here, so nothing below runs for a
                // mismatched user.
                Response.Redirect(action);
            }
        }

        string goodorderid = Request.QueryString["feiid"];//缴费订单编号，String(32)
        string total_feeTemp = Request.QueryString["total_fee"];//交易金额,BigDecimal
        string dataStr = Request.QueryString["dataStr"];
        // A non-numeric total_fee throws here, outside the try block below.
        decimal decimalTotal_fee = string.IsNullOrEmpty(total_feeTemp) ? 0 : decimal.Parse(total_feeTemp);

        // Converts the amount to fen. Example: "12.345" gives 1234.500, which decimal.Round (ties
        // go to even) turns into "1234". showtotal_fee becomes "12.34".
        decimal fenTotal_fee = decimalTotal_fee * 100;
        string total_feeTemp1 = fenTotal_fee.ToString();
        decimal roundedFenTotal_fee = decimal.Round(decimal.Parse(total_feeTemp1), 0);
        string total_fee = roundedFenTotal_fee.ToString();
        string showtotal_fee = decimal.Round(decimalTotal_fee, 2).ToString("0.00");

        CcbBank.CcbCore.LogResult("IsPostBack", "建行支付类");

        // The order is created only on the first load, not on postbacks.
        if (!IsPostBack)
        {
            if (string.IsNullOrEmpty(strOpenID) || string.IsNullOrEmpty(goodorderid) || string.IsNullOrEmpty(total_feeTemp))
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");
                CcbBank.CcbCore.LogResult("This page have not get params, cannot be inited, exit...", "建行支付类");
                submit.Visible = false;
                return;
            }
            else
            {
                try
                {
                    string notify_url = ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("jalvinex_notify_url");//支付后台服务器地址
                    string return_url = ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("jalvinex_return_url");//支付前段显示地址

                    string feeType = ConfigHelper.GetValue("FeeType");//费用类型
                    //建行支付类
                    CcbLongPayService ccbService = new CcbLongPayService();
                    string strIp = GetCurrentUserIp();
                    CcbBank.CcbCore.LogResult("strIp:" + strIp, "建行支付类");

                    // The order gets the two-decimal yuan string, not the fen value.
                    PayApiUrl = ccbService.CreateOrder(showtotal_fee, goodorderid, feeType, notify_url, return_url, strIp);

                    CcbBank.CcbCore.LogResult("GetJalviNexBankPay:下单进入收银台地址:" + PayApiUrl, "建行支付类");


                    if (!string.IsNullOrEmpty(PayApiUrl))
                    {
                        // Shows the rounded fen amount back in yuan. For example, 1234 / 100 gives
                        // 12.34.
                        Response.Write("<span style='color:#00CD00;font-size:20px'>支付金额:" + (double.Parse(total_fee) / double.Parse("100")).ToString() + "</span>");
                    }
                    else
                    {
                        Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败：请返回重试</span>");
                        submit.Visible = false;
                    }

                }
                catch (Exception ex)
                {
                    CcbBank.CcbCore.LogResult("下单失败，请返回重试ex：" + ex, "建行支付类");
                    Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
                    submit.Visible = false;
                    return;
                }
            }
        }
    }

    //读取用户访问ip
    private string GetCurrentUserIp()
    {
        string usrIp = string.Empty;
        usrIp = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
        if (string.IsNullOrWhiteSpace(usrIp))
        {
            usrIp = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
        }
        if (string.IsNullOrWhiteSpace(usrIp))
        {
            usrIp = System.Web.HttpContext.Current.Request.UserHostAddress;
        }
        if (string.IsNullOrWhiteSpace(usrIp))
        {
            return "0.0.0.0";
        }
        return usrIp;
    }
}
