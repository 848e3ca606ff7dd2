/*
 * Page that places a payment order on first load and shows the result. When the IsSafeModeUse
 * setting is "0", it first checks the openid in the query string against the session user. It
 * converts total_fee to whole fen and passes dataStr and the openid to TFWxPayService.Pay. On
 * retCode "0000" it stores pageUrl in PayApiUrl, which lives in HttpContext.Items and so lasts
 * only for this request. On missing parameters, another retCode or an exception, it writes a red
 * message and hides the submit button.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;

using Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PelmeNia;

/// <summary>
///  天府支付页面
/// </summary>
public class DORRIVIO_PelmeNia_pay : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{   
    #region 初始化类 
    protected System.Web.UI.WebControls.Button submit;

    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    /// <summary>
    /// Holds the openid query value, which is compared with the session user and passed to Pay.
    /// </summary>
    protected string strOpenID = string.Empty;
        
    #endregion   
   
    #region 参数属性
   
    /// <summary>
    /// 支付页面URL
    /// </summary>
    public static string PayApiUrl { get { return System.Web.HttpContext.Current.Items["PayApiUrl"] as string; } set { System.Web.HttpContext.Current.Items["PayApiUrl"] = value; } }

    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        #region 基础信息
        //用户OpenID
        strOpenID = Request.QueryString["openid"];
        #endregion

        #region 验证
        //验证当前用户
        string openID = SessionUtil.GetCurrentUser();
        string strDefault = "/phone/default.aspx";

        #region 安全配置
        string value = ConfigHelper.GetValue("IsSafeModeUse");
        // A blank or missing setting counts as "0", so the openid check runs unless the setting
        // holds some other value.
        value = !string.IsNullOrWhiteSpace(value) ? value : "0";
        if (value == "0")
        {
            //校验权限不通过返回默认
            if (openID != strOpenID)
            {
                // Response.Redirect with one argument ends the response, so the rest of Page_Load
                // does not run for a mismatched user.
                Response.Redirect(strDefault);
            }
        }
        #endregion
        
        #endregion
        
        #region 获取参数

        //得到费用类型ID
        string fei_id = Request.QueryString["feiid"];
        //得到总金额
        string total_fee = Request.QueryString["total_fee"];
        //得到支付数据
        string dataStr = Request.QueryString["dataStr"];

        //转换为decimal类型
        decimal dTotalFee;
        string price, total_fees = string.Empty;
        if (decimal.TryParse(total_fee, out dTotalFee))
        {
            //得到总金额（以分为单位），用于调取API
            price = (dTotalFee * new decimal(100)).ToString();
            // decimal.Round uses round-half-to-even, so "12.345" gives price "1234.500" and
            // total_fees "1234".
            total_fees = decimal.Round(decimal.Parse(price), 0).ToString();
        }
        #endregion

        #region 记录日志
        TFCore.LogResult("IsPostBack", "天府支付类");
        #endregion

        #region 初始化

        // Postbacks skip order creation entirely.
        if (!IsPostBack)
        {
            if (string.IsNullOrEmpty(dataStr) || string.IsNullOrEmpty(fei_id) || string.IsNullOrEmpty(total_fees))
            {
                Response.Write("<span style='color:#FF0000;font-size:20px'>" + "页面传参出错,请返回重试" + "</span>");
                TFCore.LogResult("This page have not get params, cannot be inited, exit...", "天府支付类");
                submit.Visible = false;
                return;
            }

            try
            {
                //调用支付服务下单
                TFWxPayService service = new TFWxPayService();
                Dictionary<string, object> result = service.Pay(dataStr, strOpenID);
                string strResult = JsonConvert.SerializeObject(result);
                TFCore.LogResult("GetPelmeNiaPay:请求收银台返回数据" + strResult, "天府支付类");
                // pageUrl is read before retCode is checked. A result without that key throws, and
                // the catch below handles it.
                string codeUrl = result["pageUrl"].ToString();
                // Equals matches only when retCode is the string "0000".
                if ("0000".Equals(result["retCode"]))
                {
                    PayApiUrl = codeUrl;
                    // Converts fen back to yuan for display, so 1234 is shown as 12.34.
                    Response.Write("<span style='color:#00CD00;font-size:20px'>" + "支付金额:" + (double.Parse(total_fees) / double.Parse("100")).ToString() + "</span>");
                }
                else
                {
                    Response.Write("<span style='color:#FF0000;font-size:20px'>" + "下单失败:" + result["retCode"] + result["retMsg"] + "</span>");
                    submit.Visible = false;
                }
            }
            catch (System.Exception ex)
            {
                TFCore.LogResult("下单失败，请返回重试ex：" + ex, "天府支付类");
                Response.Write("<span style='color:#FF0000;font-size:20px'>" + "下单失败，请返回重试" + "</span>");
                submit.Visible = false;
            }
        }
        #endregion
    }   
}
