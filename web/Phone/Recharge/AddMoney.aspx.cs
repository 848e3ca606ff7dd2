/*
 * Prepares the WeChat payment recharge page by taking an open id from the query string, resolving
 * it to a registration id and copying the matching student's card number, name, sex, class, id
 * card and school id into protected fields for the markup. It then fills the payment-channel and
 * input-money flags from configuration. Lookup failures are only logged, so the page still renders
 * with empty student fields.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Utility;
using System.Data;

public partial class Phone_Recharge_AddMoney : System.Web.UI.Page
{
    /// <summary>
    /// The student fields stay empty unless the lookup in Page_Load finds a row.
    /// </summary>
    protected string strZcID = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;   
    protected string strClass = string.Empty;
    protected string strIdCard = string.Empty;
    protected string strSchoolId = string.Empty;
    /// <summary>
    /// These "0" defaults are replaced on every load by the configuration values read at the end of
    /// Page_Load.
    /// </summary>
    protected string strCDBank = "0";   //成都银行
    protected string strWelraRexBank = "0"; //四川省农村信用社
    protected string strTongLian = "0";   //中国通联支付
    protected string strICBC = "0";   //工商银行
    protected string strGalleVio = "0";
    protected string strSCICBC = "0";   //工商银行
    protected string strPelmeNia = "0";   //天府银行
    protected string strSBPay = "0";
    protected string strXZRcuBank = "0";
    protected string strGalleNixBank = "0";
    protected string strCcbBank = "0"; //建设银行
    protected string strSysType = "0";
    protected string strOpenID = string.Empty;
    protected string IsInputMoney = string.Empty;

    protected Phone_UC_PayType PayType;
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing "oi" parameter yields null, which the whitespace check below treats like an
        // empty value.
        strOpenID = Request.QueryString["oi"];
        if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            try
            {
                strZcID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
                CCLog.Error("进入微信支付页面：学生微信strOpenID:" + strOpenID + ",注册号:strZcID:" + strZcID);
                DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity,QUERUCARDNO,school_id", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strZcID);
                // Only the first row is read; with no rows the fields keep their empty defaults
                // and the miss is logged.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
                    strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
                    strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
                    strClass = ds.Tables[0].Rows[0]["fcity"].ToString();
                    strIdCard = ds.Tables[0].Rows[0]["QUERUCARDNO"].ToString();
                    strSchoolId = ds.Tables[0].Rows[0]["school_id"].ToString();
                }
                else
                {
                    CCLog.Error("未找到此信息");
                }
            }
            catch (Exception ioe)
            {
                CCLog.Error(ioe);
            }
        }
        else
        {
            CCLog.Error("strOpenID:" + strOpenID);
        }
       
            // These reads sit outside the open id check, so they run on every request even when no
            // student was loaded.
            strSysType = ConfigHelper.GetValue("SysType");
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
            IsInputMoney = ConfigHelper.GetValue("isInputMoney");
    }
 
}
