/*
 * Code-behind for a recharge payment page. Page_Load reads the openid, amount, fee id and a ready
 * payment parameter string from the query string, and may check the openid against the session
 * user. It then converts the amount to whole cents. On first load it stores the parameter string
 * in wxJsApiParam and shows the amount, or hides the submit button when a parameter is missing.
 */
using System;
using ALRITOR.DORRIVIO.business;
using Utility;
/// <summary>
/// 充值处理
/// </summary>
public partial class DORRIVIO_Bank_cd_bank_addmoney_pay : System.Web.UI.Page
{
    protected string strOpenID = string.Empty;
    /// <summary>
    /// The property is static, but its value lives in HttpContext.Items, so it lasts only for the
    /// current request. It reads null and ignores writes when there is no context.
    /// </summary>
    public static string wxJsApiParam
    {
        get
        {
            System.Web.HttpContext context = System.Web.HttpContext.Current;
            return context == null ? null : context.Items["wxJsApiParam"] as string;
        }
        set
        {
            System.Web.HttpContext context = System.Web.HttpContext.Current;
            if (context != null)
            {
                context.Items["wxJsApiParam"] = value;
            }
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["openid"];//用户唯一标识
        string sessionOpenid = Utility.SessionUtil.GetCurrentUser();
        string relUrl = "/phone/default.aspx";
        string useSafeModel = ConfigHelper.GetValue("IsSafeModeUse");
        // A blank setting counts as "0", which turns on the openid check below.
        useSafeModel = !string.IsNullOrWhiteSpace(useSafeModel) ? useSafeModel : "0";
        if (useSafeModel == "0" && sessionOpenid != strOpenID)
        {
            Response.Redirect(relUrl);
        }
        string feiid = Request.QueryString["feiid"];
        string total_fee = Request.QueryString["total_fee"];//交易价格
        string dataStr = Request.QueryString["dataStr"];

        decimal de;
        string total = "", strMon = "";
        JsApiPay jsApiPay;
        // Example: "12.345" gives 1234.500 and rounds to even as "1234". Unparseable input leaves
        // strMon empty.
        if (decimal.TryParse(total_fee, out de))
        {
            decimal divPrive = (de * 100);
            total = divPrive.ToString();
            strMon = decimal.Round(decimal.Parse(total), 0).ToString();
        }
        CdBankCore.LogResult("IsPostBack", "银行类");
        if (!IsPostBack)
        {
            if (string.IsNullOrEmpty(strOpenID) || string.IsNullOrEmpty(strMon))
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");
                CdBankCore.LogResult("This page have not get params, cannot be inited, exit...", "银行类");
                submit.Visible = false;
                return;
            }

            jsApiPay = new JsApiPay(this);
            jsApiPay.openid = strOpenID;
            jsApiPay.total_fee = int.Parse(strMon);

            jsApiPay.total_Id = feiid;
            try
            {
                // A null dataStr throws here and falls to the catch branch's failure message.
                CdBankCore.LogResult("respDataJSAPI支付:" + dataStr.ToString(), "银行类");
                wxJsApiParam = dataStr;
                // Converts cents back to yuan for display: 1234 / 100 gives 12.34.
                Response.Write("<span style='color:#00CD00;font-size:20px'>" + "支付金额:" + ((double.Parse(jsApiPay.total_fee.ToString()) / double.Parse("100"))).ToString() + "</span>");
                return;
            }
            catch (Exception)
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>" + "下单失败，请返回重试" + "</span>");
                submit.Visible = false;
                return;
            }
        }
    }
}
