/*
 * Handles the payment step for an order passed in the query string, with openid, feiid, total_fee
 * in yuan and dataStr. When the IsSafeModeUse setting is "0" or missing, it first redirects away
 * unless the openid matches the session user. On the first load it sends dataStr and the six
 * configured key values to WelraRexCore.GetPostPayData. On success it keeps the returned pay URL
 * in session through WelraRexPayApiUrl and shows the amount; otherwise it shows an error and hides
 * the submit button.
 */
using WelraRexApi;
using System;
using System.Data;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Utility;

public class DORRIVIO_WelraRex_welrarex_pay : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Button submit;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    //四川农信应用ID
    private string APPID = ConfigHelper.GetValue("welrarex_APPID");
    //四川农信应用密钥
    private string APPSECRET = ConfigHelper.GetValue("welrarex_APPSECRET");
    //支付-农信公钥(存放至服务器)
    private string OPENEPUBK = ConfigHelper.GetValue("welrarex_OPENEPUBK");
    //我方-应用私钥
    private string APPDPRIK = ConfigHelper.GetValue("welrarex_APPDPRIK");
    //我方-验签公钥
    private string OPENVPUBK = ConfigHelper.GetValue("welrarex_OPENVPUBK");
    //支付-应用私钥
    private string APPSPRIK = ConfigHelper.GetValue("welrarex_APPSPRIK");


    /// <summary>
    /// 用户openid
    /// </summary>
    protected string strOpenID = string.Empty;
    /// <summary>
    /// 将业务数据给四川农信 返回的支付URL存储起来
    /// </summary>
    public static string WelraRexPayApiUrl
    {
        // Yields null when there is no HTTP context or session, or when the stored value is not a
        // string.
        get
        {
            HttpContext ctx = HttpContext.Current;
            return (ctx != null && ctx.Session != null) ? ctx.Session["WelraRexPayApiUrl"] as string : null;
        }
        // Without a session the assignment is dropped and nothing is stored.
        set
        {
            HttpContext ctx = HttpContext.Current;
            if (ctx != null && ctx.Session != null)
            {
                ctx.Session["WelraRexPayApiUrl"] = value;
            }
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {

        //获取页面传过来的openid
        strOpenID = Request.QueryString["openid"];
        string userCurrentOpenId = SessionUtil.GetCurrentUser();

        string indexUrl = "/phone/default.aspx";
        string IsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
        // A blank or missing setting becomes "0", so the openid check is on by default.
        IsSafeModeUse = !String.IsNullOrWhiteSpace(IsSafeModeUse) ? IsSafeModeUse : "0";
        //安全模式
        if ("0".Equals(IsSafeModeUse))
        {
            // This also fires when the openid parameter is absent but a user is in session, or the
            // reverse; Redirect ends the response, so later steps do not run.
            if (userCurrentOpenId != strOpenID)
            {
                Response.Redirect(indexUrl);
            }
        }

        //接收前一页传过来的参数 飞函编号
        string feiId = Request.QueryString["feiid"];
        //获取金额
        string total_fee = Request.QueryString["total_fee"];
        string dataStr = Request.QueryString["dataStr"];

        //接收金额单位为（元） 
        decimal totalPoints;
        string paydetailvalue = string.Empty;
        // If total_fee does not parse, paydetailvalue stays empty and the parameter check below
        // rejects the request.
        if (decimal.TryParse(total_fee, out totalPoints))
        {
            //支付金额单位是分 要乘100
            decimal sPoints = totalPoints * 100;
            string sPerPoints = sPoints.ToString();
            //最后传到支付订单中明细金额
            paydetailvalue = decimal.Round(decimal.Parse(sPerPoints), 0).ToString();
        }
        

        WelraRexApi.WelraRexCore.LogResult("IsPostBack", "四川农信支付类");

        // Postbacks skip the order request, so the stored pay URL comes from the first load.
        if (!IsPostBack)
        {
            if (string.IsNullOrEmpty(dataStr) || string.IsNullOrEmpty(feiId) || string.IsNullOrEmpty(paydetailvalue))
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");
                //记录日志
                WelraRexApi.WelraRexCore.LogResult("This page have not get params, cannot be inited, exit...", "四川农信支付类");
                submit.Visible = false;
                return;
            }
            try
            {
                // 四川农信支付下单请求 返回Tuple<响应码,响应描述,四川农信生成的下单URL>
                Tuple<string, string, string> respDataTuple = WelraRexApi.WelraRexCore.GetPostPayData(dataStr, APPID, APPSECRET, OPENEPUBK, APPDPRIK, OPENVPUBK, APPSPRIK);

                string strRespCode = respDataTuple.Item1;
                string strRespMsg = respDataTuple.Item2;

                WelraRexApi.WelraRexCore.LogResult("respData支付strRespCode:" + strRespCode + "respData支付strRespMsg:" + strRespMsg, "四川农信支付类");

                // Only this exact response code counts as success.
                if (strRespCode == "0000000000")
                {
                    // 将业务数据需要给四川农信 返回的支付URL存储起来
                    WelraRexPayApiUrl = respDataTuple.Item3;
                    // Converts cents back to yuan for display, e.g. "1234" becomes 12.34.
                    double tot = double.Parse(paydetailvalue) / double.Parse("100");
                    Response.Write("<span style='color:#00CD00;font-size:20px'>支付金额:" + tot.ToString() + "</span>");
                }
                else
                {
                    Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败:" + strRespCode + strRespMsg + "</span>");
                    submit.Visible = false;
                }
            }
            catch(Exception ex)
            {
                //接收下单失败，提示请返回重试

                WelraRexApi.WelraRexCore.LogResult("下单失败，请返回重试ex：" + ex, "四川农信支付类");
                // The exception text goes only to the log; the page shows a generic message.
                Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
                submit.Visible = false;
            }

        }
    }
}
