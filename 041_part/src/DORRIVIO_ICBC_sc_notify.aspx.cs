using System;
using Newtonsoft.Json.Linq;

public partial class DORRIVIO_ICBC_sc_notify : System.Web.UI.Page
{
    /// <summary>
    /// 工行充值异步通知：biz_content 以工行公钥验签（SHA256WithRSA），支付成功则按订单充值
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        string strBizContent = Request.Form["biz_content"];
        string strSign = Request.Form["sign"];
        IcbcCore.LogResult("异步通知biz_content:" + strBizContent, "工行充值类");
        if (string.IsNullOrWhiteSpace(strBizContent) || string.IsNullOrWhiteSpace(strSign)
            || !GalleVio.RsaUtils.verfySign(IcbcCore.GetValue("icbc_public_key"), strSign, strBizContent, "SHA256", "UTF-8"))
        {
            IcbcCore.LogResult("验签失败", "工行充值类");
            Response.Write("fail");
            return;
        }
        JObject biz = JObject.Parse(strBizContent);
        // return_code 0 为支付成功；amount 为分，order_id 为商户订单号，serial_no 为工行流水号
        if ((string)biz["return_code"] == "0")
        {
            AddMoney((string)biz["amount"], (string)biz["order_id"], (string)biz["serial_no"], "工行充值类");
        }
        Response.Write("success");
    }
}
