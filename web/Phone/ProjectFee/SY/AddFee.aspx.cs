/*
 * Reads the "oi" query value, resolves it to a user id in w_user, and redirects to
 * /Phone/Default.aspx if none matches. Otherwise it loads the student's card number, name, sex and
 * class from VIEW_SCHOOLwx_STUQUERY into the protected fields, and logs any lookup failure.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PubUnit;
using DataAccess;
using System.Data;

public partial class Phone_ProjectFee_SY_AddFee : System.Web.UI.Page
{
    /// <summary>
    /// Every field starts empty, so it stays empty when "oi" is missing or a lookup finds nothing.
    /// </summary>
    protected string strOpenID = string.Empty;
    protected string strZcID = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        this.strOpenID = Request.QueryString["oi"];
        if (!string.IsNullOrWhiteSpace(this.strOpenID))
        {
            try
            {
                this.strZcID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", this.strOpenID);
                if (string.IsNullOrWhiteSpace(this.strZcID))
                {
                    Response.Redirect("/Phone/Default.aspx");
                }
                CCLog.Error("进入微信支付页面：学生微信strOpenID:" + this.strOpenID + ",注册号:strZcID:" + this.strZcID);

                // Matches the view's Ftablename column against the user id. Only the first
                // returned row is read, so any further matching rows are ignored.
                DataSet stDs = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", this.strZcID);
                if (stDs != null && stDs.Tables[0].Rows.Count > 0)
                {
                    this.strStID = stDs.Tables[0].Rows[0]["FCARDNO"].ToString();
                    this.strStudentName = stDs.Tables[0].Rows[0]["MC"].ToString();
                    this.strSex = stDs.Tables[0].Rows[0]["fsex"].ToString();
                    this.strClass = stDs.Tables[0].Rows[0]["fcity"].ToString();
                }
                else
                    CCLog.Error("未找到此信息");
            }
            catch (Exception ex)
            {
                // Fields assigned before the exception keep their values, and later ones stay
                // empty.
                CCLog.Error(ex);
            }
        }
        else
        {
            CCLog.Error("strOpenID:" + this.strOpenID);
        }
    }
}
