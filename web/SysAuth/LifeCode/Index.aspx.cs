/*
 * Signs a visitor in through Alipay OAuth in two passes over this page. Without an auth_code in
 * the query string, it redirects to Alipay's authorize page with a redirect_uri pointing back
 * here. When Alipay returns with the code, the gateway client exchanges it for a token response.
 * The user_id from that response is passed as openid to the phone default page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PubUnit;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
public partial class SysAuth_LifeCode_Index : System.Web.UI.Page
{
    /// <summary>
    /// Read from config on every load and used both in the authorize URL and as the gateway
    /// client's app ID.
    /// </summary>
    protected string strAppID = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        strAppID = ConfigHelper.GetValue("a_appID");
        //获取授权码code
        string vCode = Request.QueryString["auth_code"];
        CCLog.Error("vCode:" + (string.IsNullOrEmpty(vCode) ? vCode : "***"));

        if (string.IsNullOrEmpty(vCode))
        {
            //生成登录授权用的URL，此链接会跳转到支付宝openAuth进行授权。
            string url = string.Format("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}&scope={1}&redirect_uri={2}", strAppID, "auth_user", HttpUtility.UrlEncode(Request.Url.Scheme+"://" + Request.Url.Host+this.ResolveUrl("~/SysAuth/LifeCode/Index.aspx")));
            //重定向到支付宝。
            Response.Redirect(url);
            return;
        }
        //初始化客户端
        IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do",  strAppID, ConfigHelper.GetValue("a_private_key"), "json", "1.0", "RSA2", ConfigHelper.GetValue("a_alipay_public_key"), "GBK", false);
        //换取授权访问令牌AccessToken
        AlipaySystemOauthTokenRequest request = new AlipaySystemOauthTokenRequest();
        //APP_AUTH或者以token方式调用API的时候使用的是authorization_code
        CCLog.Error("Code:***");
        request.GrantType = "authorization_code";
        request.Code = Request.QueryString["auth_code"];
        AlipaySystemOauthTokenResponse response = client.Execute(request);
        // The token fields sit under alipay_system_oauth_token_response; if that node or a field
        // is missing, the indexer yields null and the ToString calls below throw.
        JObject objUserID=JObject.Parse(response.Body);
        CCLog.Error("alipay_user_id:"+objUserID["alipay_system_oauth_token_response"]["alipay_user_id"].ToString());

        CCLog.Error("user_id:"+objUserID["alipay_system_oauth_token_response"]["user_id"].ToString());
        //使用用户名登录
        string strOpenID = objUserID["alipay_system_oauth_token_response"]["user_id"].ToString();
        if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            // Built from scheme and host only, so any port in the incoming URL is dropped.
            string strJump=Request.Url.Scheme + "://" + Request.Url.Host + this.ResolveUrl("~/Phone/Default.aspx");
            strJump += "?openid=" + strOpenID;
            Response.Redirect(strJump);
        }
        else
        {
            // An empty user_id is only logged, and the page renders without redirecting.
            CCLog.Error("生活号strOpenID不能为空!");
           
        }

    }
}
