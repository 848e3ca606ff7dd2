/*
 * Prepares a payment page: it reads an openid, an amount and a ready-made JS API parameter string
 * from the query, then may redirect when the session user differs from the openid. It converts the
 * amount to whole cents and, on first load, either shows an error and hides the submit button or
 * stores the parameter string and prints the amount.
 */
using System;
using System.Web;
using System.Web.UI;
using ALRITOR.DORRIVIO.business;
using SBPayApi;
using Utility;

public partial class DORRIVIO_SBPay_pay : System.Web.UI.Page
{
    /// <summary>
    /// Static, but stored in HttpContext.Items, so it holds a value only for the current request
    /// and is null until Page_Load sets it.
    /// </summary>
    public static string wxJsApiParam { get { return System.Web.HttpContext.Current.Items["wxJsApiParam"] as string; } set { System.Web.HttpContext.Current.Items["wxJsApiParam"] = value; } }//微信扫呗JS API支付需要的参数

    protected void Page_Load(object sender, EventArgs e)
    {
        SBWxPayService service = new SBWxPayService();

        strOpenID = Request.QueryString["openid"];
        #region 安全校验

        string checkOpenId = SessionUtil.GetCurrentUser();
        string returnUrl = "/phone/default.aspx";
        string ApiCheckConfig = ConfigHelper.GetValue("IsSafeModeUse");
        ApiCheckConfig = !string.IsNullOrWhiteSpace(ApiCheckConfig) ? ApiCheckConfig : "0";
        // The check runs only when the setting is missing, blank or "0"; any other value turns it
        // off.
        if (ApiCheckConfig == "0" && checkOpenId != strOpenID)
        {
            Response.Redirect(returnUrl);
        }
        #endregion
        string total_Id = Request.QueryString["feiid"];
        string total_feeStr = Request.QueryString["total_fee"];
        string respDataJSAPI = Request.QueryString["dataStr"];

        decimal total_fee;
        bool isFee = decimal.TryParse(total_feeStr, out total_fee);

        string strtotal_fee = "";
        JsApiPay jsApiPay;
        // A failed parse leaves total_fee at 0, so this yields "0". With 12.345 it yields
        // 1234.500, and decimal.Round's default to-even rounding gives 1234.
        strtotal_fee = (total_fee * 100).ToString();
        decimal b = decimal.Parse(strtotal_fee);
        b = decimal.Round(b, 0);
        strtotal_fee = b.ToString();
        SBCore.LogResult("IsPostBack", "扫呗支付类");
        if (!IsPostBack)
        {
            if (string.IsNullOrEmpty(strOpenID) || string.IsNullOrEmpty(total_feeStr) || !isFee)
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");
                SBCore.LogResult("This page have not get params, cannot be inited, exit...", "扫呗支付类");
                submit.Visible = false;
                return;
            }

            jsApiPay = new JsApiPay(this);
            jsApiPay.openid = strOpenID;
            // This sits outside the try, so an amount above int's range throws here.
            jsApiPay.total_fee = int.Parse(strtotal_fee);
            jsApiPay.total_Id = total_Id;

            try
            {
                // A missing dataStr makes ToString throw, which the catch turns into the failure
                // message.
                SBCore.LogResult("respDataJSAPI微信支付参数:" + respDataJSAPI.ToString(), "扫呗支付类");
                wxJsApiParam = respDataJSAPI;
                // Converts cents back for display, e.g. 1234 shows as 12.34.
                Response.Write("<span style='color:#00CD00;font-size:20px'>支付金额:" + (double.Parse(jsApiPay.total_fee.ToString()) / double.Parse("100")).ToString() + "</span>");
            }
            catch (Exception)
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
                submit.Visible = false;
            }
        }
    }
    #region 字段
    protected string strOpenID = string.Empty;
   
    #endregion
}
