/*
 * Maps the "oi" query value through a user lookup and then a staff lookup, leaving both results in
 * protected fields for the page markup.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DataAccess;
using PubUnit;

public partial class Phone_Leader_Default : System.Web.UI.Page
{
    protected string strMobile = string.Empty;
    protected string strSTUFF_NAME = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        string openId = Request.QueryString["oi"];        
        CCLog.Error("领导OpenID:" + openId);
        strMobile = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", openId);        
        // The user ID found just above is matched against AUTOID, with the FTYPE condition carried
        // inside the column argument, so this lookup must run second.
        strSTUFF_NAME = new DAL().GetFieldByWhere("STUFF_NAME", "PRP_STUFF_INFO", "FTYPE='新建' and AUTOID", strMobile);
    }
}
