/*
 * Sends a six-digit bind code to the posted mobile, at most once per SMSIntervalSeconds, storing
 * the code before sending and its send state after.
 */
using System;
using PubUnit;

/// <summary>
/// 绑定时获取短信验证码（UserBind 的表单）
/// </summary>
public class Phone_Bind_SendSMS : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["opID"];
        if (ConfigHelper.GetValue("IsSafeModeUse") is "" or "0" && Utility.SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }
        string strBindUrl = "UserBind.aspx" + Request.Url.Query;
        string strMobile = Request.Form["mobile"];
        if (string.IsNullOrWhiteSpace(strMobile))
        {
            Tools.WriteAlertAndRedict("请输入手机号码", strBindUrl, this);
            return;
        }
        DAL dal = new DAL();
        //间隔时间内已发送过的不再发送
        if (dal.GetLastNsSMSVaild(strMobile, Convert.ToInt64("0" + ConfigHelper.GetValue("SMSIntervalSeconds"))).Tables[0].Rows.Count > 0)
        {
            Tools.WriteAlertAndRedict("验证码已发送，请稍后再试", strBindUrl, this);
            return;
        }
        // Next(100000, 1000000) yields 100000 to 999999, so the code always has six digits.
        string strCode = new Random().Next(100000, 1000000).ToString();
        // The code is stored first. UpdateSMSVaildState then sets "1" when Post returns true, and
        // "3" when it returns false or throws.
        dal.SaveSMSVaild(strMobile, strCode);
        //1已发送/3发送失败
        string strState = "3";
        try
        {
            strState = new DuanXin.DuanXin().Post(strMobile, "您的验证码是" + strCode) ? "1" : "3";
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        dal.UpdateSMSVaildState(strMobile, strCode, strState);
        Tools.WriteAlertAndRedict(strState == "1" ? "验证码已发送" : "验证码发送失败，请稍后再试", strBindUrl, this);
    }
}
