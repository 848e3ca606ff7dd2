/*
 * Loads one student's card number, name, sex and class for the page by mapping the "oi" query
 * value to a user id, then looking that id up in a student view.
 */
using System;
using System.Data;

public partial class Phone_ProjectFee_Cyraro_FeeList : System.Web.UI.Page
{
    protected string strOpenID = string.Empty;
    protected string strFtablename = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["oi"];

        // The user id found here is the value matched against the view's Ftablename column.
        strFtablename = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);

        #region 获取学生信息

        DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);
        // Only the first row is read. If no row comes back, an error is logged and the protected
        // strings stay empty.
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
            return;
        }

        #endregion
    }
}
