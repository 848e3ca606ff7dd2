/*
 * On load, the page works out a student key from the query string, taken from "zcid" or looked up
 * from the "oi" value, then reads that student's name into a field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Web.Security;

public partial class Phone_HeadMasterQuery_DakaList : System.Web.UI.Page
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
        strOpenID = Request.QueryString["oi"];
        // A non-blank "zcid" wins over "oi". If both are blank, strFtablename stays empty and the
        // lookup below still runs with it.
        if (!string.IsNullOrWhiteSpace(Request.QueryString["zcid"]))
        {
            strFtablename = Request.QueryString["zcid"];
            strTeacherName = Request.QueryString["teacher"];
        }
        else if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            // The w_user row's user_id becomes the key for this open ID.
            strFtablename = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
            strTeacherName = Request.QueryString["teacher"];
        }

        // This runs on every load, postbacks included.
        strStudentName = new DAL().GetFieldByWhere("MC", "TALVEBEX_CUST_STU", "Ftablename", strFtablename);
    }
}
