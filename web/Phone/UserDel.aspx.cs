/*
 * Unbinds the account whose open_id arrives as the opID query value: when the IsSafeModeUse
 * setting is "0", a mismatch with the session user sends the caller to the default page first. It
 * then logs the linked user_id, calls DelWxUser, and shows a success or failure alert before
 * returning to the default page.
 */
using System;
using Utility;
using DataAccess;

public partial class Phone_UserDel : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            string strOpenID = Request.QueryString["opID"];
            string strOpenID_Cook = SessionUtil.GetCurrentUser();
            string strDefltUrl = "/phone/default.aspx";
            string strIsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
            // A missing or blank setting becomes "0", so the session check runs unless the config
            // sets another value.
            strIsSafeModeUse = !string.IsNullOrWhiteSpace(strIsSafeModeUse) ? strIsSafeModeUse : "0";

            if (strIsSafeModeUse == "0")
            {
                if (strOpenID_Cook != strOpenID)
                {
                    Response.Redirect(strDefltUrl);//如果URL传进来的值无效则返回默认主页
                }
            }

            DAL dal = new DAL();
            string defaultpage = "../Phone/Default.aspx";
            // user_id is read only so it can appear in the log line below.
            string strUser_id = dal.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
            CCLog.Error("解绑操作,strOpenID: " + strOpenID + ",strUser_id:" + strUser_id);
            int[] arrResDel = dal.DelWxUser(strOpenID);
            // Success is judged only by the first count being above zero, and both outcomes lead
            // to the same page.
            if (arrResDel[0] > 0)
            {
                Tools.WriteAlertAndRedict("解除绑定成功！", defaultpage, this);
            }
            else
            {
                Tools.WriteAlertAndRedict("解除绑定失败！", defaultpage, this);
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so no alert or redirect from this method follows them.
            CCLog.Error(ex);
        }
    }
}
