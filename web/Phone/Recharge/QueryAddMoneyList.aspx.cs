/*
 * Works out which student record to show from the query string, then loads that student's card
 * number, name, sex and class into protected fields for the page markup. The lookup key comes from
 * "zcid" and "term", or else from the user ID mapped to the "oi" open ID.
 */
using PubUnit;
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using DataAccess;

public class Phone_Recharge_QueryAddMoneyList : Page
{

    /// <summary>
    /// Key for the view query; stays empty when neither query-string route supplies one.
    /// </summary>
    protected string strFtablename = string.Empty;
    protected string strTerm = string.Empty;

    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;


    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["oi"];      
        
        CCLog.Error("strStudentName:" + strOpenID);

        // Both parameters must be non-blank; if only one is present, the open-ID route is tried
        // instead.
        if (!string.IsNullOrWhiteSpace(Request.QueryString["zcid"]) && !string.IsNullOrWhiteSpace(Request.QueryString["term"]))
        {
            strFtablename = Request.QueryString["zcid"];
            strTerm = Request.QueryString["term"];
        }
        else if(!string.IsNullOrWhiteSpace(strOpenID))
        {
            DAL dalSearch = new DAL();
            strFtablename = dalSearch.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
            // The open-ID route has no term in the URL, so a fixed term value is used.
            strTerm = "全部";
        }

        // Runs even when the key is empty; only the first matching row is read.
        DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);

        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
            strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
            strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
            strClass = ds.Tables[0].Rows[0]["fcity"].ToString();
        }
        else
        {
            // With no row, the display fields keep their empty defaults.
            CCLog.Error("未找到此信息");
        }
    }
}
