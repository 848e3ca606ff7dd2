/*
 * Each page load reads the "oi" query value into strOpenID, then stores DAL's GetFieldByWhere
 * result for it in strStuId for the page to use.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Phone_My_MyList : System.Web.UI.Page
{
    protected string strOpenID = string.Empty;
    protected string strStuId = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        strOpenID = Request.QueryString["oi"];
        // A missing or blank "oi" becomes an empty string, so GetFieldByWhere never receives null.
        strOpenID = string.IsNullOrWhiteSpace(strOpenID) ? "" : strOpenID;
        strStuId = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
    }
}
