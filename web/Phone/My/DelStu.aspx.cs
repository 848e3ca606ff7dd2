/*
 * Removes a student from the comma-separated user_ids of the user bound to oi, after checking that
 * the student is in that list, and reports the result on MyList.
 */
using System;
using System.Web;
using Utility;

/// <summary>
/// 学生列表：移除已绑定的学生
/// </summary>
public class Phone_My_DelStu : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["oi"];
        string strIsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
        strIsSafeModeUse = !string.IsNullOrWhiteSpace(strIsSafeModeUse) ? strIsSafeModeUse : "0";
        if (strIsSafeModeUse == "0" && SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }

        string strListUrl = "MyList.aspx?oi=" + HttpUtility.UrlEncode(strOpenID);
        try
        {
            DAL dal = new DAL();
            string strStuID = Request.Form["stu"];
            string strUserIds = dal.GetFieldByWhere("user_ids", "w_user", "open_id", strOpenID);
            //不在列表中的学生不移除
            if (string.IsNullOrEmpty(strStuID) || Array.IndexOf(strUserIds.Split(','), strStuID) < 0)
            {
                Tools.WriteAlertAndRedict("移除失败！", strListUrl, this);
                return;
            }
            //排在首位的学生后面带逗号，其余的前面带逗号
            int iType = strUserIds.StartsWith(strStuID + ",") ? 1 : 2;
            CCLog.Error("移除学生,strOpenID:" + strOpenID + ",strStuID:" + strStuID);
            // A positive count from DelStu means the student was removed. Errors in this block are
            // only logged, with no alert written.
            if (dal.DelStu(strStuID, strOpenID, iType) > 0)
            {
                Tools.WriteAlertAndRedict("移除成功！", strListUrl, this);
            }
            else
            {
                Tools.WriteAlertAndRedict("移除失败！", strListUrl, this);
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
    }
}
