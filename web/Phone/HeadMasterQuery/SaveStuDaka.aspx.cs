/*
 * Saves a student attendance entry posted from AddStuDaka for the id posted as zcid, then returns
 * to DakaList with oi, zcid and teacher kept in the query.
 */
using System;
using System.Web;
using PubUnit;

/// <summary>
/// 保存学生考勤（AddStuDaka 的表单）
/// </summary>
public class Phone_HeadMasterQuery_SaveStuDaka : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["oi"];
        if (ConfigHelper.GetValue("IsSafeModeUse") is "" or "0" && Utility.SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }
        string strFtablename = Request.Form["zcid"];
        string strTeacherName = Request.Form["teacher"];
        // One URL-encoded query serves the error returns to AddStuDaka and the success redirect,
        // so both pages keep the same zcid and teacher.
        string strQuery = "?oi=" + HttpUtility.UrlEncode(strOpenID) + "&zcid=" + HttpUtility.UrlEncode(strFtablename) + "&teacher=" + HttpUtility.UrlEncode(strTeacherName);
        string strBegTime = Request.Form["begTime"];
        string strEndTime = Request.Form["endTime"];
        // Only the dates are checked here. type goes through Convert.ToInt32, so a missing type
        // becomes 0 and a non-numeric one throws into the catch.
        if (string.IsNullOrWhiteSpace(strBegTime) || string.IsNullOrWhiteSpace(strEndTime))
        {
            Tools.WriteAlertAndRedict("请选择开始和结束日期", "AddStuDaka.aspx" + strQuery, this);
            return;
        }
        try
        {
            new DAL().SaveStuDaka(strFtablename, strTeacherName, Convert.ToInt32(Request.Form["type"]), strBegTime, strEndTime, Request.Form["remark"]);
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
            Tools.WriteAlertAndRedict("保存失败，请返回重试", "AddStuDaka.aspx" + strQuery, this);
            return;
        }
        Response.Redirect("DakaList.aspx" + strQuery);
    }
}
