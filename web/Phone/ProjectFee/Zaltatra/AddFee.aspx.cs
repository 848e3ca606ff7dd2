/*
 * Loads a student's details for a fee page, keyed by the "oi" query value. It finds the matching
 * user_id in w_user and redirects to the phone home page when none exists. It then fills the
 * protected strings from a student view and from the 迎新报名 payable record. Failures are logged, not
 * shown, so any field whose lookup fails or finds nothing stays empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

public partial class Phone_ProjectFee_Zaltatra_AddFee : System.Web.UI.Page
{
    /// <summary>
    /// Every field starts as an empty string and keeps that value unless a lookup below fills it.
    /// </summary>
    protected string strOpenID = string.Empty;
    protected string strZcID = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty; 
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;
    protected string HotelType = string.Empty;//住宿类型
    protected string IsLoan = string.Empty;  //是否贷款
    protected string LoanAmount = string.Empty; //贷款金额
    protected string IsReduction = string.Empty;//是否缓交
    protected string ReductionAmount = string.Empty; //缓交金额

    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["oi"];
        if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            try
            {
                DAL dal = new DAL();
                strZcID = dal.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
                if (string.IsNullOrWhiteSpace(strZcID))
                {
                    Response.Redirect("/Phone/Default.aspx");
                }
                //写日志
                CCLog.Error("进入微信支付页面：学生微信strOpenID:" + strOpenID + ",注册号:strZcID:" + strZcID);

                // Matches the view's Ftablename column against the user_id found above; when
                // several rows match, only the first is read.
                DataSet dsuser = dal.GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strZcID);
                if (dsuser != null && dsuser.Tables[0].Rows.Count > 0)
                {
                    strStID = dsuser.Tables[0].Rows[0]["FCARDNO"].ToString();
                    strStudentName = dsuser.Tables[0].Rows[0]["MC"].ToString();
                    strSex = dsuser.Tables[0].Rows[0]["fsex"].ToString();
                    strClass = dsuser.Tables[0].Rows[0]["fcity"].ToString();
                }
                else
                {
                    CCLog.Error("未找到此信息");
                }
                // Only the first payable row is used; if GetPayableData returns null, reading Rows
                // throws and lands in the catch.
                DataTable dt = dal.GetPayableData(strZcID, "迎新报名");
                if (dt.Rows.Count > 0)
                {
                    HotelType = dt.Rows[0]["住宿类别"].ToString();
                    IsLoan = dt.Rows[0]["是否助学贷款"].ToString();
                    LoanAmount = dt.Rows[0]["贷款金额"].ToString();
                    IsReduction = dt.Rows[0]["是否缓交学费"].ToString();
                    ReductionAmount = dt.Rows[0]["缓交金额"].ToString();
                }
            }
            catch (Exception ex)
            {
                // Logged only; fields filled before the exception keep their values and the rest
                // stay empty.
                CCLog.Error(ex);
            }
        }
        else
        {
            CCLog.Error("strOpenID:" + strOpenID);
        }
    }
}
