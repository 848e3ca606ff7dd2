/*
 * Binds the open id from the query string to a user found by user type, ID card number and mobile
 * number posted from UserBind, optionally after checking an SMS code, then returns to UserBind
 * with the same query.
 */
using System;
using System.Data;
using PubUnit;

/// <summary>
/// 按身份证号和手机号码绑定用户（UserBind 的表单）
/// </summary>
public class Phone_Bind_SaveBind : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["opID"];
        // When IsSafeModeUse is "" or "0", only the session's own user may post for this opID;
        // anyone else goes to the phone home page.
        if (ConfigHelper.GetValue("IsSafeModeUse") is "" or "0" && Utility.SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }
        //绑定后回到UserBind，由它按用户类型跳转
        string strBindUrl = "UserBind.aspx" + Request.Url.Query;
        //已绑定的用户不再保存
        if (new DAL().GetFieldByWhere("w_user", "open_id", strOpenID))
        {
            Response.Redirect(strBindUrl);
        }
        string strUserType = Request.Form["userType"];
        string strCardId = Request.Form["cardId"];
        string strMobile = Request.Form["mobile"];
        if (string.IsNullOrWhiteSpace(strUserType) || string.IsNullOrWhiteSpace(strCardId) || string.IsNullOrWhiteSpace(strMobile))
        {
            Tools.WriteAlertAndRedict("请输入身份证号和手机号码", strBindUrl, this);
            return;
        }
        try
        {
            DAL dal = new DAL();
            // The code check runs only when IsVaildCode is "1". The "0" prefix makes an empty
            // SMSVaildSeconds parse as 0, and the stored code must equal vaildCode exactly.
            if (ConfigHelper.GetValue("IsVaildCode") == "1")
            {
                //有效时间内最近一次发送的验证码
                DataSet ds = dal.GetLastNsSMSVaild(strMobile, Convert.ToInt64("0" + ConfigHelper.GetValue("SMSVaildSeconds")));
                if (ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0]["vaild_code"].ToString() != Request.Form["vaildCode"])
                {
                    Tools.WriteAlertAndRedict("验证码不正确", strBindUrl, this);
                    return;
                }
            }
            // CheckUser must return exactly 1; otherwise the text from GetBegUserID becomes the
            // alert.
            if (dal.CheckUser(strUserType, strCardId, strMobile) != 1)
            {
                Tools.WriteAlertAndRedict(dal.GetBegUserID(strUserType, strCardId, strMobile), strBindUrl, this);
                return;
            }
            // The user id is looked up again from the same three values and saved with the open
            // id.
            dal.SaveWeiXinUser(Convert.ToInt32(strUserType), dal.GetBegUserID(strUserType, strCardId, strMobile), strOpenID);
            dal.SaveQueryBind(strMobile, strOpenID);
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
            Tools.WriteAlertAndRedict("绑定失败，请返回重试", strBindUrl, this);
            return;
        }
        Response.Redirect(strBindUrl);
    }
}
