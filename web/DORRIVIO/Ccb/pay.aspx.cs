/*
 * Checks the caller against the session user, reads a fee, an id and a Base64-encoded payload from
 * the query string, and converts the fee to fen. On first load it shows the amount and stores the
 * payload as PayApiUrl, but only if the payload starts with the configured cashier URL. Otherwise
 * it shows an error and hides the submit button.
 */
using System;
using System.Web;
using Utility;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using CcbBank;

public class DORRIVIO_Ccb_pay : System.Web.UI.Page,System.Web.SessionState.IRequiresSessionState
{
    protected Button submit;
    protected HtmlForm Form1;
    protected string strOpenID=string.Empty;
    /// <summary>
    /// Backed by HttpContext.Items, so the value lasts only for the current request even though the
    /// property is static.
    /// </summary>
    public static string PayApiUrl { get { return System.Web.HttpContext.Current.Items["PayApiUrl"] as string; } set { System.Web.HttpContext.Current.Items["PayApiUrl"] = value; } }
    protected void Page_Load(object sender, EventArgs e)
    {
       strOpenID = Request.QueryString["openid"];
       string userLoginName =Utility.SessionUtil.GetCurrentUser();
       string loginPageSrc = "/phone/default.aspx";
       string safeModeSwitch = ConfigHelper.GetValue("IsSafeModeUse");
       // A missing or blank setting counts as "0", and "0" turns on the openid check.
       safeModeSwitch = (!string.IsNullOrWhiteSpace(safeModeSwitch)) ? safeModeSwitch : "0";
       if (safeModeSwitch == "0" && userLoginName != strOpenID)
       {
           // Response.Redirect with only a URL ends the response, so no later code runs for a
           // mismatched user.
           Response.Redirect(loginPageSrc);
       }

        string feiId = Request.QueryString["feiid"];
        string total_fee = Request.QueryString["total_fee"];
        string dataStr = Request.QueryString["dataStr"];
        dataStr = Util.DecodeBase64("utf-8", dataStr ?? "");
        decimal dTotalFee;

        string total_fee1;
        string tf = string.Empty;
        if (decimal.TryParse(total_fee, out dTotalFee))
        {
            decimal feeInFen = dTotalFee * (new decimal(100));
            total_fee1 = feeInFen.ToString();
            tf = decimal.Round(decimal.Parse(total_fee1), 0).ToString();
        }

        CcbCore.LogResult("IsPostBack", "建行支付类");
        if (!IsPostBack)
        {
            if (string.IsNullOrEmpty(dataStr) || string.IsNullOrEmpty(feiId) || string.IsNullOrEmpty(tf))
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");
                CcbCore.LogResult("This page have not get params, cannot be inited, exit...", "建行支付类");
                submit.Visible = false;
                return;
            }
            try
            {
                // The prefix is compared as an ordinal (exact) string.
                if (!string.IsNullOrWhiteSpace(dataStr) && dataStr.StartsWith(CcbCore.GetValue("ccb_cashierUrl"), StringComparison.Ordinal))//下单，只去建行收银台
                {
                    PayApiUrl = dataStr;
                    // Divides the fen value by 100 to show the amount in the original unit.
                    Response.Write("<span style='color:#00CD00;font-size:20px'>支付金额:" + (double.Parse(tf) / double.Parse("100")).ToString() + "</span>");
                }
                else
                {
                    Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败</span>");
                    submit.Visible = false;
                }
            }
            catch (Exception ex)
            {
                CcbCore.LogResult("下单失败，请返回重试ex：" + ex, "建行支付类");
                Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
                submit.Visible = false;
            }
        }
    }
}
