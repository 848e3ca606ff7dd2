/*
 * Reads app credentials and a short template id from configuration, asks WeiXin for the full
 * template id, and sends a fee-reminder template message only when the reply's errcode is zero. A
 * helper resolves template ids through an ini file cache and writes any id it gets back to that
 * file, so later lookups skip the request. Failed lookups are logged with text from the error-code
 * map. ConfigGlobalCredential is called before the WeiXin calls in both paths.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Loogn.WeiXinSDK;
using Newtonsoft.Json.Linq;
using Utility;

public partial class Phone_Test : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        // An empty or whitespace id or secret sends nothing and logs an error instead; MubanId
        // itself is not checked.
        string appId = ConfigHelper.GetValue("APPID");
        string appSecret = ConfigHelper.GetValue("APPSECRET");
        string MubanId = ConfigHelper.GetValue("MubanId");

        // The request body carries the configured short id under template_id_short.
        JObject MsgJO = new JObject(new JProperty("template_id_short", MubanId));
        if (!string.IsNullOrWhiteSpace(appId) && !string.IsNullOrWhiteSpace(appSecret))
        {
            // Credentials are set before the lookup, since the WeiXin calls that follow use them.
            WeiXin.ConfigGlobalCredential(appId, appSecret);
            string strMsgTemp = WeiXin.GetMsgTemplateID(MsgJO);   //获取微信消息模板消息ID  
            JObject getJo = JObject.Parse(strMsgTemp);
            // Only errcode 0 leads to sending; any other code ends the handler without a log
            // entry.
            if (Convert.ToInt64(getJo["errcode"].ToString()) == 0)
            {
                // The body holds the recipient, the resolved template_id, a link target and a data
                // object whose first, keyword1 to keyword3 and remark entries each hold a value
                // and a color.
                JObject jo = new JObject(
                    new JProperty("touser", "OPENID_PLACEHOLDER"),
                     new JProperty("template_id", getJo["template_id"].ToString()),
                     new JProperty("url", "http://pay.example/Phone/StudentPay/PayBillDownload.aspx?no=0032440"),
                     new JProperty("data",
                         new JObject(
                             new JProperty("first",
                                 new JObject(
                                  new JProperty("value", "示例学校提醒您的孩子欠费了"),
                                     new JProperty("color", "#173177"))),
                             new JProperty("keyword1",
                                 new JObject(
                                  new JProperty("value", "张三"),
                                     new JProperty("color", "#173177"))),
                             new JProperty("keyword2",
                                 new JObject(
                                  new JProperty("value", "学费"),
                                     new JProperty("color", "#173177"))),
                             new JProperty("keyword3",
                                 new JObject(
                                  new JProperty("value", "-300元"),
                                     new JProperty("color", "#173177"))),
                               new JProperty("remark",
                                 new JObject(
                                  new JProperty("value", "请您及时缴费"),
                                     new JProperty("color", "#173177")))
                                 )
                                     )
                  );
                WeiXin.SendMsgTemplate(jo);
        }
        }
    else
    {
            CCLog.Error("推送消息未找到此用户appId和appSecret");
        }




    }

    /// <summary>
    /// Returns the full template id for publicId, reading the WxTemp section of
    /// XmlSet\WxTempIdCfg.ini first; publicId serves both as the ini key and as template_id_short.
    /// </summary>
    private string GetWxMsgTemp(string publicId, string appId, string appSecret)
    {
        WeiXin.ConfigGlobalCredential(appId, appSecret);
        string WxMuBanId = XmlHelper.Read("WxTemp", publicId, @"XmlSet\WxTempIdCfg.ini");
        // Only a missing or blank cached value triggers the remote lookup.
        if (string.IsNullOrWhiteSpace(WxMuBanId))
        {
            JObject MsgJO = new JObject(new JProperty("template_id_short", publicId));
            string strMsgTemp = WeiXin.GetMsgTemplateID(MsgJO);   //获取微信消息模板消息ID  
            JObject getJo = JObject.Parse(strMsgTemp);
            long errCode = Convert.ToInt64(getJo["errcode"].ToString());
            if (errCode == 0)
            {
                WxMuBanId = getJo["template_id"].ToString();
                // Once the id is stored, the next call for the same publicId returns straight from
                // the ini read.
                XmlHelper.IniWriteValue("WxTemp", publicId, WxMuBanId, @"XmlSet\WxTempIdCfg.ini");
            }
            else
            {
                // On failure WxMuBanId keeps the value read from the ini, null or blank, and that
                // is what the method returns.
                CCLog.Error(GetErCodeMsg(errCode.ToString()));
            }


        }

        return WxMuBanId;

    }


    /// <summary>
    ///  根据错误码获取错误信息，增加可操作性
    /// </summary>
    private string GetErCodeMsg(string errCode)
    {
        // Codes are matched as strings, which is why the caller passes errCode.ToString(); 45011
        // gives the rate-limit text, while an unlisted code such as 99999 falls to default, which
        // puts the code into the message.
        switch (errCode)
        {
            case "-1":
                return "系统繁忙";
            case "40001":
                return "access_token或AppSecret 错误";
            case "40003":
                return "不合法的 OpenID";
            case "40013":
                return "不合法的 AppID ";
            case "40037":
                return "订阅模板 id 为空不正确";
            case "43101":
                return "用户拒绝接受消息，如果用户之前曾经订阅过，则表示用户取消了订阅关系";
            case "43019":
                return "需要将接收者从黑名单中移除";
            case "48002":
                return "粉丝拒收消息";
            case "41030":
                return "page路径不正确";
            case "43004":
                return "需要接收者关注";
            case "45011":
                return "API 调用太频繁，请稍候再试";
            case "45026":
                return "模板数量过多,请进入该公众号或服务号后台，删除不需要的模板后再试!";
            default:
                return "微信公众号错误码为" + errCode + "该错误未在系统记录。";
        }



    }

  
}
