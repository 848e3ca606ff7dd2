/*
 * Takes the "code" request value, gets a user record for it from Enterprise.GetCurrentUser, and
 * redirects to the phone home page with that record's userid as the openid query value; when no
 * record comes back, the outcome is only written to the DingCore log.
 */
using System;

public class SysAuth_Ding_ServerApi : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        string code = Request["code"];
        var userInfo = Enterprise.GetCurrentUser(code);
        // An empty result is only logged, and the page then renders without redirecting.
        if (userInfo.Count > 0)
        {
            string strUserID = userInfo["userid"].ToString();
            DingCore.WriteLog("userId:" + strUserID, "钉钉支付类");

            if (strUserID != null)
            {
                string ProjUrl = Request.Url.Scheme + "://" + Request.Url.Host +
                                 ResolveUrl("~/Phone/Default.aspx");

                ProjUrl = ProjUrl + "?openid=" + strUserID;

                DingCore.WriteLog("DD_strUrl:" + ProjUrl, "钉钉支付类");

                // Redirect with no second argument ends the response here.
                Response.Redirect(ProjUrl);
            }
            else
            {
                DingCore.WriteLog("钉钉strUserID不能为空!", "钉钉支付类");
            }
        }
        else
        {
            DingCore.WriteLog("钉钉接口返回UserID不存在!", "钉钉支付类");
        }
    }
}
