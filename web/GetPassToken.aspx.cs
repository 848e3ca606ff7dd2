/*
 * Writes an access-token reply to the HTTP response, chosen by the IsTokenUse setting. "0" fetches
 * a token with the APPID/APPSECRET settings and encrypts it with two further settings; "1" returns
 * the fetched token as is; any other value writes a status-1 reply with an empty token. Each reply
 * wraps a JSON-like body after a string(length) prefix.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Utility;
using Loogn.WeiXinSDK;
public partial class GetPassToken :  System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string us = ConfigHelper.GetValue("IsTokenUse");

        string appId = ConfigHelper.GetValue("APPID");
        string appSecret = ConfigHelper.GetValue("APPSECRET");

        // A missing or blank setting falls back to "1", so by default the token is returned
        // unencrypted.
        us = (!string.IsNullOrWhiteSpace(us)) ? us : "1";
        if (us.Equals("0"))
        {
            string token = WeiXin.GetAccessTokenUi(appId, appSecret);

            string qywxappId = ConfigHelper.GetValue("wpff_appId");
            string qywxappSecret = ConfigHelper.GetValue("wpff_appSecret");

            // The length in the prefix below counts this encrypted text, not the raw token.
            string qywxtoken = Util.Encrypt(token, qywxappId, qywxappSecret);

            // expire_time is a fixed literal in every reply, not taken from the token.
            string shuchu = "string(" + qywxtoken.Length + ") \"{ \"status\":0,\"access_token\":\"" + qywxtoken + "\",\"expire_time\":1569310945,\"err_msg\":\"ok\"}\"";
            Response.Write(shuchu);

        }
        else if (us.Equals("1"))
        {
            string token = WeiXin.GetAccessTokenUi(appId, appSecret);

            string shuchu = "string(" + token.Length + ") \"{ \"status\":0,\"access_token\":\"" + token + "\",\"expire_time\":1569310945,\"err_msg\":\"ok\"}\"";
            Response.Write(shuchu);
        }
        else
        {
            // The prefix length is 0 because the access_token field is empty.
            string shuchu = "string(0) \"{ \"status\":1,\"access_token\":\"\",\"expire_time\":0,\"err_msg\":\"无权限\"}\"";
            Response.Write(shuchu);
        }

    }
}
