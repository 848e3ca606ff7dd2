/*
 * Runs on each page that uses this WeChat master page. It picks an open ID from the query string.
 * When the IsSafeModeUse setting is missing or "0", it compares that ID with the session user and
 * redirects to the phone home page on a mismatch or a failed lookup. It then sets the page title
 * from configuration, falling back to a database value.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Cryptography.X509Certificates;
using DataAccess;
using Utility;
using PubUnit;

public partial class MasterPageWechat : System.Web.UI.MasterPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            String openIDQuery = Request.QueryString["oi"];
            String openIDPost = Request.QueryString["opID"];
            // "opID" wins when it holds non-blank text; otherwise "oi" is used, which may be null.
            String openID = !string.IsNullOrWhiteSpace(openIDPost) ? openIDPost : openIDQuery;
            DAL dal = new DAL();

            String wechatHomeUrl = "/phone/default.aspx";
            string isSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
            // A missing or blank setting becomes "0", so the session check below runs unless it is
            // configured otherwise.
            isSafeModeUse = string.IsNullOrWhiteSpace(isSafeModeUse) ? "0" : isSafeModeUse;
            if (isSafeModeUse == "0")   //采用安全模式
            {
                string sessionOpenId = null;
                try
                {
                    sessionOpenId = Utility.SessionUtil.GetCurrentUser();
                    string userNo = Request.QueryString["no"];
                    string bsKey = Request.QueryString["bsKey"];
                    // When both are non-blank, the open ID comes from two lookups: the "no" row
                    // gives ITEMBH, which is matched as user_id in w_user to get open_id.
                    if (!string.IsNullOrWhiteSpace(userNo) && !string.IsNullOrWhiteSpace(bsKey))
                    {
                        String itemBH = dal.GetFieldByWhere("ITEMBH", "SCHOOL_SKFREE", "ID", userNo);
                        openID = dal.GetFieldByWhere("open_id", "w_user", "user_id", itemBH);
                    }
                }
                catch (Exception lookupEx)
                {
                    CCLog.Error(lookupEx.Message);
                    Response.Redirect(wechatHomeUrl);
                }

                // String inequality compares values, so a null session user and a null open ID
                // count as equal.
                if (sessionOpenId != openID)
                {
                    Page.Visible = false;   //Mono可能吞掉try内Redirect的中止，页面不再输出
                    Response.Redirect(wechatHomeUrl);
                }
            }

            string schoolName = ConfigHelper.GetValue("SchoolName");
            string dispSchoolName= ConfigHelper.GetValue("DispSchoolName");
            string dalSchoolName = dal.GetFieldByWhere("SOFTUSEDW", "PRP_SYS_PARA", "1","1");
            // Title precedence is DispSchoolName, then SchoolName, then SOFTUSEDW from
            // PRP_SYS_PARA.
            string title = string.IsNullOrWhiteSpace(schoolName)? dalSchoolName: schoolName;
            Page.Title = string.IsNullOrWhiteSpace(dispSchoolName) ? title : dispSchoolName;
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
    }
}
