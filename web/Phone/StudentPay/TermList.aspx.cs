/*
 * Identifies the caller by the "oi" query value and looks up the matching user_id in w_user by
 * open_id. On a match, it loads the payment-channel switches from configuration and builds a QR
 * code link that carries the Base64-encoded user id. The protected fields hold these results for
 * the page markup, and any field left unset keeps its "0" or empty default. An unknown open id
 * redirects to /Phone/Default.aspx, while a missing one is only logged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Utility;
using DataAccess;
using PubUnit;


public partial class Phone_StudentPay_TermList : System.Web.UI.Page
{
    protected Phone_UC_PayType PayType;
    protected string strSysType = "0";
    protected string strZcID = string.Empty;
    protected string strOpenID = string.Empty;
    /// <summary>
    /// Each channel switch stays "0" unless the user lookup succeeds and configuration overwrites
    /// it.
    /// </summary>
    protected string strCDBank = "0";
    /// <summary>
    /// 农村信用社支付
    /// </summary>
    protected string strWelraRexBank = "0";
    /// <summary>
    /// 通联支付
    /// </summary>
    protected string strTongLian = "0";
    /// <summary>
    /// 工行支付
    /// </summary>
    protected string strICBC = "0";
    /// <summary>
    /// 汇付天下支付
    /// </summary>
    protected string strGalleVio = "0";
    /// <summary>
    /// 四川工行支付
    /// </summary>
    protected string strSCICBC = "0";
    protected string strPelmeNia = "0";
    protected string strSBPay = "0";
    protected string strXZRcuBank = "0";
    protected string strGalleNixBank = "0";
    /// <summary>
    /// 建设银行
    /// </summary>
    protected string strCcbBank = "0";
    protected string IsPayByInfo = "0";

    protected string strQRcodeUrl = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        // This value is null or empty when the parameter is absent, and every later lookup depends
        // on it.
        strOpenID = Request.QueryString["oi"];
        IsPayByInfo = ConfigHelper.GetValue("IsPayByInfo");
        strSysType = ConfigHelper.GetValue("SysType");
         
        if (string.IsNullOrWhiteSpace(strOpenID) == false)
        {
            try
            {
                // An empty result means no w_user row matched this open id.
                strZcID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
                if (!string.IsNullOrWhiteSpace(strZcID))
                {
                    strCDBank = ConfigHelper.GetValue("IsBankUse");
                    strWelraRexBank = ConfigHelper.GetValue("IsWelraRexBankUse");
                    strTongLian = ConfigHelper.GetValue("IsTongLianUse");
                    strICBC = ConfigHelper.GetValue("IsICBCUse");
                    strGalleVio = ConfigHelper.GetValue("IsGalleVioUse");
                    strSCICBC = ConfigHelper.GetValue("IsSCICBCUse");
                    strPelmeNia = ConfigHelper.GetValue("IsPelmeNiaUse");
                    strSBPay = ConfigHelper.GetValue("IsSBPayUse");
                    strXZRcuBank = ConfigHelper.GetValue("IsXZRcuBankUse");
                    strGalleNixBank = ConfigHelper.GetValue("IsGalleNixBankUse");
                    strCcbBank = ConfigHelper.GetValue("IsCcbBankUse");
                    // DomainUrl is joined with no separator, so it must end with its own slash.
                    strQRcodeUrl = ConfigHelper.GetValue("DomainUrl") + "Phone/Default.aspx?state=" + Util.EncodeBase64("utf-8", strZcID);
                }
                else
                {
                    Response.Redirect("/Phone/Default.aspx");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the page still renders with whatever fields
                // were set before the failure.
                CCLog.Error(ex);
            }
        }
        else
        {
            // The page then renders with every field at its default.
            CCLog.Error("strOpenID:" + strOpenID);
        }
    }
}
