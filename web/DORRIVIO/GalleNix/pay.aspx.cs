/*
 * Reads an openid, order id, yuan amount and a prepared JS API parameter string from the query
 * string, and converts the amount to whole fen. On the first load it either reports missing or
 * unparsable input and hides the submit button, or builds a JsApiPay from the values. It then
 * stores the parameter string in the request's Items and prints the amount back in yuan.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using ALRITOR.DORRIVIO.business;
using ALRITOR.DORRIVIO.common;
using CalbeZo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


public class DORRIVIO_GalleNix_pay : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Button submit;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    protected string strOpenID = string.Empty;
    /// <summary>
    /// Backed by HttpContext.Items, so although static the value lives only for the current request
    /// and is null until set below.
    /// </summary>
    public static string wxJsApiParam
    {
        get { return System.Web.HttpContext.Current.Items["wxJsApiParam"] as string; }
        set { System.Web.HttpContext.Current.Items["wxJsApiParam"] = value; }
    }
    protected void Page_Load(object sender, EventArgs e)
    {

        strOpenID = Request.QueryString["openid"];
        string strOrderid = Request.QueryString["feiid"];
        string strtotal_fee = Request.QueryString["total_fee"];
        //获取统一支付接口参数
        string dataStr = Request.QueryString["dataStr"];

        decimal total_fees;
        // On a failed parse total_fees is 0, so the conversion below still runs before validation
        // rejects the request.
        bool isFee = decimal.TryParse(strtotal_fee, out total_fees);
        string feeInFenText;
        string roundedFen;
        ALRITOR.DORRIVIO.business.JsApiPay jsApiPay;
        decimal feeInFen = total_fees * 100;
        feeInFenText = feeInFen.ToString();
        // decimal.Round uses banker's rounding: 12.345 yuan gives 1234.5 fen, which rounds to
        // 1234.
        roundedFen = decimal.Round(decimal.Parse(feeInFenText), 0).ToString();
        CalbeZo.IXNEDORCore.LogResult("IsPostBack", "云南农信支付类");
        if (!IsPostBack)//第一次请求页面
        {
            if (string.IsNullOrEmpty(strOpenID) || string.IsNullOrEmpty(strtotal_fee) || !isFee)//传参数不能为空
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");
                CalbeZo.IXNEDORCore.LogResult("This page have not get params, cannot be inited, exit...", "云南农信支付类");
                this.submit.Visible = false;
                return;
            }


            jsApiPay = new ALRITOR.DORRIVIO.business.JsApiPay(this);
            jsApiPay.openid = strOpenID;
            jsApiPay.total_fee = int.Parse(roundedFen);//全局参数转币
            jsApiPay.total_Id = strOrderid;


            try
            {
                //纯字符串返回JSON传递

                CalbeZo.IXNEDORCore.LogResult("respDataJSAPI微信支付参数:" + dataStr.ToString(), "云南农信支付类");
                // Reached only when dataStr is present; a null dataStr throws on the log line
                // above and falls into the catch.
                wxJsApiParam = dataStr.ToString();

                // Converts fen back to yuan for display: 1234 fen prints as 12.34.
                Response.Write("<span style='color:#00CD00;font-size:20px'>支付金额:" + (double.Parse(jsApiPay.total_fee.ToString()) / double.Parse("100")).ToString() + "</span>");



            }
            catch (Exception)
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
                this.submit.Visible = false;
            }
        }

    }
}
