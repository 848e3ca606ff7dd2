/*
 * Records a head teacher's clock-in for the user bound to oi, with the posted remark and the
 * client address, then shows the clock list for that teacher.
 */
using System;
using System.Web;
using PubUnit;

/// <summary>
/// 班主任在线打卡（HeadMasterQuery/Default 的打卡表单）
/// </summary>
public class Phone_HeadMasterQuery_SaveKaoQin : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["oi"];
        if (ConfigHelper.GetValue("IsSafeModeUse") is "" or "0" && Utility.SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }
        DAL dal = new DAL();
        string strAUTOID = dal.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
        // The teacher name is read before saving and is used only in the list link.
        string strTeacherName = dal.GetFieldByWhere("STUFF_NAME", "PRP_STUFF_INFO", "FTYPE='新建' and AUTOID", strAUTOID);
        int iResult = 0;
        try
        {
            // iResult stays 0 when SaveKaoQin throws, so any result other than 1, error included,
            // returns to Default with a failure alert.
            iResult = dal.SaveKaoQin(strAUTOID, Request.Form["remark"], Request.UserHostAddress);
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        if (iResult != 1)
        {
            Tools.WriteAlertAndRedict("打卡失败，请返回重试", "Default.aspx?oi=" + HttpUtility.UrlEncode(strOpenID), this);
            return;
        }
        Response.Redirect("DakaList.aspx?oi=" + HttpUtility.UrlEncode(strOpenID) + "&teacher=" + HttpUtility.UrlEncode(strTeacherName));
    }
}
