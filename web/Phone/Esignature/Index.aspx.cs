/*
 * Fills the page's protected string fields, which the markup reads, with one student's profile.
 * Page_Load takes an open ID from the "oi" query value and may redirect when it differs from the
 * session user. It then looks up the user_id for that open ID in w_user and reads one row from
 * VIEW_SCHOOLwx_STUQUERY with it. Lookup problems are only logged, so the page still renders with
 * empty fields.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Utility;

public partial class Phone_Esignature_Index : System.Web.UI.Page
{
    //电子签名

    protected string strCustomerName = string.Empty;
    protected string strZcID = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strGrade = string.Empty;
    protected string strRank = string.Empty;
    protected string strRemarks = string.Empty;
    protected string strNowTime = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        strNowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        string strOpenID = Request.QueryString["oi"];
        string onlyCurUser = Utility.SessionUtil.GetCurrentUser();
        string defaultUrl = "/phone/default.aspx";
        //根据配置安全模式使用选择是否切换账户
        string isSafe = ConfigHelper.GetValue("IsSafeModeUse");
        // A blank or missing setting counts as "0", so the session match check below is on by
        // default.
        isSafe = !string.IsNullOrWhiteSpace(isSafe) ? isSafe : "0";
        if (isSafe == "0" && onlyCurUser != strOpenID)
        {
            // Redirect with no second argument ends the response, so the lookups below do not run
            // for a mismatched user.
            Response.Redirect(defaultUrl);
        }
        if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            try
            {
                DAL dc = new DAL();
                strCustomerName = dc.GetFieldByWhere("SOFTUSEDW", "PRP_SYS_PARA", "1", "1");
                //开户的微信编号
                strZcID = dc.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
                CCLog.Error("进入微信支付页面：学生微信strOpenID:" + strOpenID + ",注册号:strZcID:" + strZcID);
                    //存储的视图
                    System.Data.DataSet ds = dc.GetFieldByWhereDs("FCARDNO,MC,fsex,FSTUMC,FAREABANK,FMEMO", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strZcID);
                    // Only the first row is read, and with no rows every profile field stays
                    // empty.
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
                        strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
                        strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
                        strGrade = ds.Tables[0].Rows[0]["FSTUMC"].ToString();
                        strRank = ds.Tables[0].Rows[0]["FAREABANK"].ToString();
                        strRemarks = ds.Tables[0].Rows[0]["FMEMO"].ToString();
                    }
                    else
                    {
                        CCLog.Error("未找到此信息");
                    }
            }
            catch (Exception ee)
            {
                // Any failure is logged and swallowed: fields set before it keep their values and
                // the rest stay empty.
                CCLog.Error(ee);
            }
        }
        else
        {
            // A blank open ID skips all lookups and only logs.
            CCLog.Error("strOpenID:" + strOpenID);
        }
    }
}
