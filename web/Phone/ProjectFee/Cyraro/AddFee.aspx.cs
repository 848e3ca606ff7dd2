/*
 * Loads a student's details for display when the page opens. It maps the "oi" query-string value
 * to a registration number, sending the user to the phone default page if none is found. It then
 * reads the student's card number, name, sex and class, plus a bedding-purchase flag, into
 * protected strings for the page markup.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PubUnit;
using System.Data.SqlClient;


public class Phone_ProjectFee_Cyraro_AddFee : System.Web.UI.Page
{
    protected string strOpenID = string.Empty;//openid
    protected string strZcID = string.Empty;//注册号

    protected string strStudentName = string.Empty;//姓名
    protected string strSex = string.Empty;//性别 
    protected string strStID = string.Empty;//学号
    protected string strClass = string.Empty;//班级
    protected string HotelType = string.Empty;//入住类型	：单间、标准间、套间
    protected string IsLoan = string.Empty;//是否借床
    protected string LoanAmount = string.Empty;//借床价格	
    protected string IsReduction = string.Empty;//是否优惠
    protected string ReductionAmount = string.Empty;//优惠价格
    /// <summary>
    /// Every field starts empty and keeps that value when a lookup finds nothing or throws, because
    /// the catch only logs, so the markup shows blanks instead of an error.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["oi"];//openid
        if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            try
            {
                DAL dal = new DAL();
                // The registration number is the key for both later lookups, so a missing one
                // sends the user to the phone default page.
                strZcID = dal.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID); //用户注册号，登录名  
                if (string.IsNullOrWhiteSpace(strZcID))
                {
                    Response.Redirect("/Phone/Default.aspx");
                }
                CCLog.Error("进入微信支付页面：学生微信strOpenID:" + strOpenID + ",注册号:strZcID:" + strZcID);
                DataSet ds = dal.GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strZcID);
                // Only the first matching row is read; with no match the four student fields stay
                // empty and the case is only logged.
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

                DataTable dtFields = dal.GetPayableData(strZcID, "迎新报名");
                // The bedding flag comes from the first payable row only; an empty table leaves
                // IsLoan empty.
                if (dtFields.Rows.Count > 0)
                {
                    IsLoan = dtFields.Rows[0]["自愿购买床上用品"].ToString();
                }
            }
            catch (Exception ex)
            {
                CCLog.Error(ex);
            }

        }
        else
        {
            // Reached when "oi" is missing or blank, so nothing is loaded.
            CCLog.Error("strOpenID:" + strOpenID);
        }
    }
}
