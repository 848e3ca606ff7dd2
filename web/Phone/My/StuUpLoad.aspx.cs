/*
 * Prepares settings for a phone page that uploads pictures. Page_Load reads a picture count limit
 * and a system type from configuration. When the type is "1", it uses the "oi" query value to look
 * up the matching user_id in w_user. It then builds a WeChat JS-SDK signature for chooseImage and
 * stores it as JSON in protected fields the page can render. Errors are logged and swallowed, so
 * fields keep their defaults.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class Phone_My_StuUpLoad : System.Web.UI.Page
{
    protected String vSysType = "0";
    protected string MobileBindState = "0";
    /// <summary>
    /// Stays "0" unless GetConfig serializes a sign package.
    /// </summary>
    protected string strConfig = "0";


    protected string strOpenID = string.Empty; //微信唯一认证
    protected string strStuId = string.Empty;
    protected int LimitNum;
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {

            String strLimitNum = ConfigHelper.GetValue("PicLimitNum");
            // Blank gives 0, but non-numeric text such as "abc" throws, and the catch then skips
            // the SysType read, so vSysType stays "0".
            LimitNum = string.IsNullOrWhiteSpace(strLimitNum) ? 0 : Convert.ToInt32(strLimitNum);

            vSysType = ConfigHelper.GetValue("SysType");
            if (vSysType == "1")
            {
                String AppId = string.Empty;
                String AppSecret = string.Empty;

                strOpenID = Request.QueryString["oi"];
                // A missing "oi" leaves strStuId empty and strConfig "0".
                if (!String.IsNullOrWhiteSpace(strOpenID))
                {
                    DAL dal = new DAL();
                    strStuId = dal.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);

                    AppSecret = ConfigHelper.GetValue("APPSECRET");
                    AppId = ConfigHelper.GetValue("APPID");
                    GetConfig(AppId, AppSecret);
                }
                else
                {
                    CCLog.Error("微信strOpenID不能为空,微信认证失败！");
                }
            }

        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
    }


    private void GetConfig(string strAppId,string strAppSecret)
    {
        try
        {
            bool appOpen = false;
            WeChatJsSdk.SdkCore.JSSDK jssdk = new WeChatJsSdk.SdkCore.JSSDK(strAppId, strAppSecret, appOpen);
            var signPackage = jssdk.GetSignPackage(WeChatJsSdk.SdkCore.JsApiEnum.chooseImage);

            System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            strConfig = jsonSerializer.Serialize(signPackage);
            CCLog.Error("strConfig" + strConfig);
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
    }

}
