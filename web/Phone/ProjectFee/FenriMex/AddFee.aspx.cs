/*
 * Loads a student's details for a payment page from the oi query-string value. That value is
 * matched against open_id in w_user to get a user_id, which then keys a query on
 * VIEW_SCHOOLwx_STUQUERY through its Ftablename column. A blank user_id sends the browser to
 * /Phone/Default.aspx. Values from the first returned row fill the protected string fields; when
 * the parameter is blank, no row matches or a step throws, the fields keep their empty defaults
 * and the problem is logged.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using PubUnit;
using DataAccess;

public partial class Phone_ProjectFee_FenriMex_AddFee : System.Web.UI.Page
{

    /// <summary>
    /// Protected, so the markup-derived page class can read them.
    /// </summary>
    protected string strOpenID = string.Empty;
    protected string strZcID = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["oi"];
        if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            try
            {
                DAL DalMy = new DAL();
                strZcID = DalMy.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
                if (string.IsNullOrWhiteSpace(strZcID))
                {
                    Response.Redirect("/Phone/Default.aspx");
                }
                CCLog.Error("进入微信支付页面：学生微信strOpenID:" + strOpenID + ",注册号:strZcID:" + strZcID);
                DataSet ds = DalMy.GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strZcID);
                // Only the first row is used if the view returns several.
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
            catch (Exception Ex)
            {
                CCLog.Error(Ex);
            }
        }
        else
        {
            CCLog.Error("strOpenID:" + strOpenID);
        }

    }
}
