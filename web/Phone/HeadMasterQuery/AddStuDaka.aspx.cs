/*
 * Fills protected string fields with one student's card number, name, sex and class, found in a
 * view by a key from the query string: "zcid" if present, otherwise the user_id mapped from the
 * "oi" open id.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PubUnit;
public partial class Phone_HeadMasterQuery_AddStuDaka : System.Web.UI.Page
{
    protected string strOpenID = string.Empty;
    protected string strFtablename = string.Empty;
    protected string strTeacherName = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["oi"]; ;
        // "zcid" takes precedence over the open id; if both are blank the key stays empty and the
        // lookup below still runs.
        if(!string.IsNullOrWhiteSpace(Request.QueryString["zcid"]))
        {
            strFtablename = Request.QueryString["zcid"];
            strTeacherName = Request.QueryString["teacher"];
        }
        else if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            strFtablename = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
            strTeacherName = Request.QueryString["teacher"];
        }

        System.Data.DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);
        // Only the first matching row is read; with no match the student fields keep their empty
        // defaults and an error is logged.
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
}
