/*
 * Reads the "oi" query value, looks up the matching user_id in w_user, then loads that student's
 * card number, name, sex and fcity from the student view into the page's string fields, logging an
 * error when no row is found.
 */
using PubUnit;
using System;
using System.Data;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Data.SqlClient;

public class Phone_ProjectFee_FenriMex_FeeList : System.Web.UI.Page
{
    #region 变量
    protected string strOpenID = string.Empty;
    protected string strFtablename = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["oi"];
        //判断是否有此学生
        strFtablename = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);

        // The user_id found above is matched against the view's Ftablename column.
        DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);
        // When no row is found, every field stays string.Empty. When several rows match, only the
        // first is used.
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
            strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
            strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
            // strClass takes the fcity column.
            strClass = ds.Tables[0].Rows[0]["fcity"].ToString();
        }
        else
        {
            CCLog.Error("未找到此信息");
        }
    }
}
