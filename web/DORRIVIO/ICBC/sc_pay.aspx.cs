/*
 * Reads a payment page's query string, shows the amount and hands the caller-supplied dataStr on
 * as the JS API parameter string for this request. On first load it may redirect home when the
 * session user and the openid differ. It then scales the amount to hundredths, rounded to whole
 * units, and checks that openid and amount are present and parse. On bad input, or when the try
 * block throws, it writes a red error and hides the submit control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using ALRITOR.DORRIVIO.business;
using System.Data.SqlClient;

using sdk_cop;
using Utility;

public partial class DORRIVIO_ICBC_sc_pay : System.Web.UI.Page
{
    protected string strOpenID=string.Empty;

    /// <summary>
    /// Backed by HttpContext.Items, so although the property is static, each request reads and
    /// writes only its own value.
    /// </summary>
    public static String wxJsApiParam
    {
        get { return System.Web.HttpContext.Current.Items["wxJsApiParam"] as string; }
        set { System.Web.HttpContext.Current.Items["wxJsApiParam"] = value; }
    }
    protected void Page_Load(object sender,EventArgs e) 
    {
        String pt = Request.QueryString["pt"];
        String orderTypeString = "四川工行缴学费类";
        pt = !string.IsNullOrWhiteSpace(pt) ? pt : "0";
        // A pt of "0", or a missing or blank one, keeps the first label; any other value selects
        // the second. The label only tags log entries.
        orderTypeString = pt == "0" ? orderTypeString : "四川工行充值类";
        IcbcCore.LogResult("IsPostBack", orderTypeString); 
        if (!IsPostBack) 
        {
            strOpenID = Request.QueryString["openid"];
            string userCurrentOpenId = SessionUtil.GetCurrentUser();
            string homeUrl = "/phone/default.aspx";
            string isSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
            isSafeModeUse = !string.IsNullOrWhiteSpace(isSafeModeUse) ? isSafeModeUse : "0";
            // The check runs only when the setting is "0" or unset. Response.Redirect here also
            // ends the response, so nothing below runs.
            if (isSafeModeUse == "0" && userCurrentOpenId != strOpenID)
            {
                Response.Redirect(homeUrl);
            }
            string strOrderID = Request.QueryString["feiid"];
            string total_fee = Request.QueryString["total_fee"];
            string dataStr = Request.QueryString["dataStr"];
            decimal tfee;
            bool isFee = decimal.TryParse(total_fee, out tfee);

            // If TryParse failed, tfee is 0 and this yields "0", but the isFee check below returns
            // first.
            decimal temp = tfee * 100;
            string ts =temp.ToString();
            // Decimal.Round defaults to round-half-to-even. For example, "12.345" gives 1234.500
            // and then "1234".
            string total_fee_final = Decimal.Round(decimal.Parse(ts), 0).ToString();
            
            

            IcbcCore.LogResult("strOpenID:" + strOpenID, orderTypeString);
            IcbcCore.LogResult("strOrderID:" + strOrderID, orderTypeString);
            IcbcCore.LogResult("totalfee:" + total_fee, orderTypeString);
            if (String.IsNullOrEmpty(strOpenID) || String.IsNullOrEmpty(total_fee) || !isFee)
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");
                IcbcCore.LogResult("This page have not get params, cannot be inited, exit...", orderTypeString);
                submit.Visible = false;
                return;
            }
            JsApiPay jsApiPay = new JsApiPay(this);
            jsApiPay.openid = strOpenID;
            jsApiPay.total_fee = int.Parse(total_fee_final);
            jsApiPay.total_Id = strOrderID;
            try
            {
                IcbcCore.LogResult("respDataJSAPI微信支付参数:" + dataStr.ToString(), orderTypeString); 
                // If dataStr is absent, the ToString call above throws, and the catch below shows
                // the failure message instead.
                wxJsApiParam = dataStr;
                // Divides the scaled amount back by 100, so 1234 is shown as 12.34.
                Response.Write("<span style='color:#00CD00;font-size:20px'>支付金额:" + (double.Parse(jsApiPay.total_fee.ToString()) / double.Parse("100")).ToString() + "</span>");
            }
            catch (Exception ex)
            { 
                Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
                submit.Visible = false;
            }
        }
    }
}
