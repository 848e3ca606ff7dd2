/*
 * Looks up a user ID from the oi query value, then a staff name from that ID, and keeps both in
 * protected fields the page can render.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


public partial class Phone_FinanceCount_Index : System.Web.UI.Page
{
    protected string strMobile = string.Empty; 
    protected string strSTUFF_NAME = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        string open_id = Request.QueryString["oi"];

        CCLog.Error("财务OpenID:" + open_id);
        strMobile = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", open_id);
        // Uses the user ID from the previous lookup as the AUTOID value, with an FTYPE condition
        // carried in the column argument.
        strSTUFF_NAME = new DAL().GetFieldByWhere("STUFF_NAME", "PRP_STUFF_INFO", "FTYPE='新建' and AUTOID", strMobile);
    }
}
