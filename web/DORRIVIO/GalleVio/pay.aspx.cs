/*
 * Payment page for WeChat JSAPI payment: it reads the openid, amount and a ready-made payment
 * parameter string from the query string. When the safe-mode setting is "0" or unset, the
 * logged-in user must match the openid. The amount is converted from yuan to whole fen. On first
 * load the page either shows an error and hides the submit button, or stores the parameter string
 * for this request and shows the amount.
 */
using Utility;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using ALRITOR.DORRIVIO.business; 
using GalleVio;

public class DORRIVIO_GalleVio_pay : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.WebControls.Button submit;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    protected string strOpenID = string.Empty;
    protected string vSysType = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        // 判断系统渠道类型
        vSysType = GalleVioCore.GetValue("SysType");
        // An empty or whitespace setting falls back to channel type "1".
        vSysType = string.IsNullOrWhiteSpace(vSysType) ? "1" : vSysType;

        // 获取openID
        strOpenID = Request.QueryString["openid"];

        // 检查当前登陆用户与openid是否一致
        String userId = SessionUtil.GetCurrentUser();

        String returnUrl = "/phone/default.aspx";

        String isSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");

        isSafeModeUse = !string.IsNullOrWhiteSpace(isSafeModeUse) ? isSafeModeUse : "0";

        // A missing setting counts as "0", so the user check runs by default.
        if (isSafeModeUse == "0")
        {
            //如果登录用户与提交的openID不一致，则跳转到默认首页。
            if (userId != strOpenID)
            {
                Response.Redirect(returnUrl);
            }
        }

        

        #region 此方案传参，前台做签名、MD5摘要、订单号，后台直接计算显示
        string feiid = Request.QueryString["feiid"];
        string total_fee = Request.QueryString["total_fee"];
        //前台传的签名串
        string dataStr = Request.QueryString["dataStr"];
   
        decimal RealTotal_fee;
        bool isFee = Decimal.TryParse(total_fee, out RealTotal_fee);
        string total, Total;
        #region 此方案传总价，元转换成分
        // If total_fee does not parse, RealTotal_fee stays 0. For example, "12.34" gives 1234.00,
        // which becomes the string "1234" two lines below.
        decimal Total_fee = RealTotal_fee * 100;//toal用于显示

        //------------------此方案传总价，需要元转换成分--------------
        //获取总价
        total = Total_fee.ToString();
        //金额转换四舍五入
        Total = decimal.Round(decimal.Parse(total), 0).ToString();
        #endregion

        #endregion

        GalleVioCore.LogResult("IsPostBack", "汇付天下支付类");

        if (!IsPostBack)
        {

            // The check uses isFee, so a non-numeric amount is rejected here even though the
            // conversion above already ran with 0.
            if (string.IsNullOrEmpty(strOpenID) || string.IsNullOrEmpty(total_fee) || !isFee)
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");

                GalleVioCore.LogResult("This page have not get params, cannot be inited, exit...", "汇付天下支付类");

                submit.Visible = false;
                return;
            }

            // 产生js Param
            JsApiPay jsApiPay = new JsApiPay(this);
            jsApiPay.openid = strOpenID;
            jsApiPay.total_fee = Int32.Parse(Total);
            jsApiPay.total_Id = feiid;

            try
            {
                //此方案前台直接传微信支付参数
                GalleVioCore.LogResult("respDataJSAPI微信支付参数:" + dataStr.ToString(), "汇付天下支付类");
                
                // If dataStr is absent, the ToString call above throws. The catch below then shows
                // the order-failure message.
                wxJsApiParam = dataStr.ToString();
                
                // Divides the fen value by 100 to show yuan again, for example 1234 becomes 12.34.
                Response.Write("<span style='color:#00CD00;font-size:20px'>支付金额:" + (Double.Parse(jsApiPay.total_fee.ToString()) / Double.Parse("100")).ToString() + "</span>");
            }
            catch(Exception ex)
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
                submit.Visible = false;
            }
        }
    }

    /// <summary>
    /// Backed by HttpContext.Items, so the value lasts only for the current request.
    /// </summary>
    public static string wxJsApiParam { get { return System.Web.HttpContext.Current.Items["wxJsApiParam"] as string; } set { System.Web.HttpContext.Current.Items["wxJsApiParam"] = value; } }
}
