/*
 * Looks up a student from a WeChat identity in the query string and exposes the student's details
 * as protected strings for the page markup. The identity is mapped to a registration id through
 * w_user, and that id is used to query the student view. Lookup failures are logged and leave the
 * fields empty. Two configuration settings are read at the end.
 */
using System;
using System.Data;
using DataAccess;
using PubUnit;
using System.Data.SqlClient;
using Utility;

public partial class Phone_FastPay_Index : System.Web.UI.Page
{
    protected string strZcID= string.Empty;//学生户口号
    protected string strStudentName = string.Empty;//学生姓名
    protected string strSex = string.Empty;//性别
    protected string strStID = string.Empty;//学号
    protected string strClass = string.Empty;//班级
    protected string strBankPayType = "0";//是否进行银行缴费绑定检查
    protected string strSysType = "0";
    protected string strOpenID = string.Empty;//微信公众号身份信息

    protected void Page_Load(object sender, EventArgs e)
    {
        // When oi is missing or blank, no lookup runs and the student fields stay empty.
        strOpenID = Request.QueryString["oi"];
        if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            try
            {
                strZcID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
                CCLog.Error("进入微信支付页面：学生微信strOpenID:" + strOpenID + ",注册号:strZcID:" + strZcID);
                DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strZcID);
                // Only the first matching row is used, and a thrown exception is logged by the
                // catch below.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
                    strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
                    strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
                    strClass = ds.Tables[0].Rows[0]["fcity"].ToString();
                }
                else
                {
                    CCLog.Error("未找到此信息");
                }
            }
            catch (Exception ex)
            {
                CCLog.Error(ex);
            }
        }
        else
        {
            CCLog.Error("strOpenID:" + strOpenID);
        }
        // These settings are read whether or not the lookup succeeded, replacing the "0" defaults.
        strBankPayType = ConfigHelper.GetValue("IsBankUse");
        strSysType = ConfigHelper.GetValue("SysType");
    }
}
