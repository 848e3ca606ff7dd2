/*
 * Builds a bank cashier order for the fees named in the query string. Page_Load first checks that
 * the session user matches the openid parameter. It then turns the yuan amount into a fen string
 * for display and a two-decimal yuan string for the order. On the first load it checks the
 * parameters, asks PELTABEXWxPayService.AddOrder for a cashier address and keeps it in PayApiUrl.
 * Any failure shows a red message and hides the submit button.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Utility;
using System.Security.Cryptography;
using GarleLor;

public partial class CashierPaymentPage : System.Web.UI.Page
{
    protected string strOpenID = string.Empty; //openid
    /// <summary>
    /// 下单地址
    /// </summary>
    public static string PayApiUrl { get { return System.Web.HttpContext.Current.Items["PayApiUrl"] as string; } set { System.Web.HttpContext.Current.Items["PayApiUrl"] = value; } }

    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["openid"];
        string user = Utility.SessionUtil.GetCurrentUser();

        string curUrl = "/phone/default.aspx";

        string IsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
        // A missing or blank setting counts as "0", which keeps the openid check on.
        IsSafeModeUse = !string.IsNullOrWhiteSpace(IsSafeModeUse) ? IsSafeModeUse : "0";
        if (IsSafeModeUse == "0")
        {
            if (user != strOpenID)
            {
                // Response.Redirect with one argument ends the response, so nothing below runs for
                // a mismatched user.
                Response.Redirect(curUrl);
            }
        }


        string feeid = Request.QueryString["feiid"];//费项ID，多个费项已逗号隔开
        string totalFee = Request.QueryString["total_fee"];
        string dataStr = Request.QueryString["dataStr"];

        decimal PriBillMoney;//应缴金额
        // If total_fee doesn't parse, PriBillMoney is 0 and isFee is false, and the check below
        // then stops the page.
        bool isFee = decimal.TryParse(totalFee, out PriBillMoney);
        string jine = (PriBillMoney * 100).ToString();//将元转成分

        decimal decimalFee, decimalFee2;//最终下单金额变量
        string total_fee, peltabex_money, notify_url, return_url, FeeType;
        GarleLor.PELTABEXWxPayService peltabexPayService;

        // decimal.Round uses banker's rounding: "12.345" gives jine "1234.500", which rounds to
        // 1234 fen, and the yuan amount rounds to 12.34, so peltabex_money is "12.34".
        decimalFee = decimal.Round(decimal.Parse(jine), 0);
        total_fee = decimalFee.ToString();//分行与农商行的接口是保留0不是两位
        decimalFee2 = decimal.Round(PriBillMoney, 2);

        peltabex_money = decimalFee2.ToString("0.00");

        GarleLor.PELTABEXCore.LogResult("IsPostBack", "徐州农商行支付类");
        if (!IsPostBack)
        {
            if (string.IsNullOrEmpty(this.strOpenID) || string.IsNullOrEmpty(feeid) || string.IsNullOrEmpty(totalFee) || !isFee)
            {
                this.Response.Write("<span style='color:#FF0000;font-size:20px'>页面传参出错,请返回重试</span>");
                GarleLor.PELTABEXCore.LogResult("This page have not get params, cannot be inited, exit...", "徐州农商行支付类");
                this.submit.Visible = false;
                return;
            }

            #region 构建请求通用
            try
            {
                #region 徐州农商行付款sql
                FeeType = ConfigHelper.GetValue("FeeType");
                notify_url = ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("xzrcu_notify_url");//分行 异步通知地址
                return_url = ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("xzrcu_return_url");//分行 跳转url

                peltabexPayService = new GarleLor.PELTABEXWxPayService();
                // An empty address is treated as an order failure below.
                PayApiUrl = peltabexPayService.AddOrder(peltabex_money, feeid, FeeType, notify_url, return_url);
                GarleLor.PELTABEXCore.LogResult("GetXZRcuBankPay:下单进入收银台地址:" + PayApiUrl, "徐州农商行支付类");

                if (!string.IsNullOrEmpty(PayApiUrl))
                    this.Response.Write("<span style='color:#00CD00;font-size:20px'>支付金额:" + (double.Parse(total_fee) / double.Parse("100")).ToString() + "</span>");
                else
                {
                    this.Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败：请返回重试</span>");
                    this.submit.Visible = false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception text, stack trace included, goes to the log, while the user sees
                // only the generic message.
                GarleLor.PELTABEXCore.LogResult("下单失败，请返回重试ex：" + ex, "徐州农商行支付类");
                this.Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
                this.submit.Visible = false;
            }


            #endregion
        }
    }
}
