/*
 * Builds an ICBC payment order from query-string values, sends it through the sdk_cop client and
 * writes the gateway's reply straight into the page. Page_Load first checks that the session user
 * matches the openid parameter unless safe mode is switched off. It then logs the inputs, converts
 * the fee to whole fen, fills an IcbcCardPayModel with configured merchant and callback values,
 * and executes the request. Any exception after the identity check, such as a bad fee or a network
 * failure, is logged under the order type name and shown to the user as a red failure message.
 */
using sdk_cop;
using sdk_cop.Model;
using System;
using System.Data;
using System.Net;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Utility;
public partial class DORRIVIO_ICBC_pay : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // feiid is passed unchanged as the merchant order_id sent to the bank.
        string strOrderID = Request.QueryString["feiid"];
        string openid = Request.QueryString["openid"];
        string ptType = Request.QueryString["pt"];
        // The session user is compared with openid below, and a mismatch only matters when safe
        // mode is "0".
        string openid1 = Utility.SessionUtil.GetCurrentUser();
        string LoginUrl = "/phone/default.aspx";
        string SafeMode = ConfigHelper.GetValue("IsSafeModeUse");
        // A missing or blank IsSafeModeUse setting counts as "0", so the identity check is on by
        // default.
        SafeMode= !string.IsNullOrWhiteSpace(SafeMode)?SafeMode:"0";
        if (SafeMode == "0" && openid1!= openid)
        {
            // Response.Redirect with one argument ends the response, so the order code does not
            // run for a mismatched user.
            Response.Redirect(LoginUrl);
        }
        string typeName = "工行缴费类";
        // Only pt equal to "1" picks the recharge label, while a blank or any other value keeps
        // the payment label; the label is the log category and is later sent as mer_var.
        ptType = !string.IsNullOrWhiteSpace(ptType) ? ptType : "0";
        typeName = ptType.Equals("1") ? "工行充值类" : typeName;
        string strTot_Fee = Request.QueryString["total_fee"];
        string strFITEMTYPE = Request.QueryString["fITEMTYPE"];
        IcbcCore.LogResult("strOpenID:" + openid, typeName);
        IcbcCore.LogResult("strOrderID:" + strOrderID, typeName);
        IcbcCore.LogResult("totalfee:" + strTot_Fee, typeName);
        IcbcCore.LogResult("strFITEMTYPE:" + strFITEMTYPE, typeName);
        try
        {
            string app_id = IcbcCore.GetValue("icbc_appId");
            string private_key = IcbcCore.GetValue("icbc_private_key");
            string public_key = IcbcCore.GetValue("icbc_public_key");
            // Decimal.Parse uses the current culture and throws on a null or non-numeric
            // total_fee, and the outer catch turns that into the failure message.
            decimal tot_fee= Decimal.Parse(strTot_Fee);
            string total_amount1 = (tot_fee * 100).ToString();
            // The fee in yuan is scaled to fen and rounded with decimal's default to-even mode, so
            // "12.345" gives 1234.500 and then 1234, while "12.355" gives 1235.500 and then 1236.
            string amt = Decimal.Round(decimal.Parse(total_amount1), 0).ToString();
            // Both callback URLs are the configured domain joined directly to a configured path,
            // so the path settings must not repeat the domain.
            string order_notify_url = IcbcCore.GetValue("DomainUrl") + IcbcCore.GetValue("icbc_notify_url");
            string return_url = IcbcCore.GetValue("DomainUrl") + IcbcCore.GetValue("icbc_pay_url");
            string mer_var3 = IcbcCore.GetValue("FeeType");
            string serviceUrl = IcbcCore.GetValue("icbc_interfaceUrl");
            string merId = IcbcCore.GetValue("icbc_merId");
            string merId_prtcl_no = IcbcCore.GetValue("icbc_merId_prtcl_no");
            string strRet = "";
            // The client signs with RSA2 using the configured private key and is also given the
            // configured ICBC public key.
            HomeIcbcClient client = new HomeIcbcClient(app_id, IcbcConstants.SIGN_TYPE_RSA2, private_key, public_key);
            QrcodePayRequestV3 request = new QrcodePayRequestV3();
            request.setServiceUrl(serviceUrl);
            IcbcCardPayModel content = new IcbcCardPayModel();
            content.icbc_appid = app_id; //商城为应用的id  
            //商户订单时间取的是时间戳   
            string time = DateTime.Now.ToString("yyyyMMddHHmmss");
           
            //商户订单时间  格式：YYYYMMDDHHMMSS
            content.order_date = time;
            //商户订单号   
            content.order_id = strOrderID;
            //订单金额  
            content.amount = amt;
            //分期期数
            content.installment_times = "1";
            //币种  001-人民币
            content.cur_type = "001";
            //商户线下门店编号
            content.mer_id = merId;
            //分行核发的商户代码
            content.mer_prtcl_no = merId_prtcl_no;
            //商户账户号
            content.mer_acct = "";
            //商品描述信息
            content.merchant_info = "";
            //支持语言
            content.language = "";
            //商品编号
            content.goods_id = "";
            //商品数量
            content.goods_num = "";
            //物流费用
            content.carriage_amt = "";
            //自定义提示信息
            content.mer_hint = "";
            //商户页面地址异步返回的url---如果是微信支付可以不传该字段      全路径http://商户域名/**/order_notify.apx  
            content.merURL = order_notify_url;
            //若有此参数 只能是http或https开头  return_url===http://www.baidu.com/index.do  商户提供的返回客户端的url  跳到商城首页
            content.return_url = return_url;
            //商户自定义域
            content.mer_var = typeName;
            //标识有前台响应即调用前台接口，有前台响应后 不再跳转前台接口
            content.auto_refer_sec = "";
            // 标识是否使用电子钱包-电子钱包的功能的标识  1：百行e付钱包/数字人天下钱包   2：微通钱包   默认为空时(一般不传)，是调用微信支付或支付宝（按sdk传的tradeType来确认）
            content.wallet_flag = "";
            //外部应用的id
            content.external_app_id = "";
            //	买家客户号/买家客户代码
            content.cust_id = "";
            // 	买家手机/银联支付预占客户手机号
            content.mobile = "";
            // 信用卡类型   如果设置，可为三种选择
            content.credit_type = "";
            //回执报文模式
          content.notify_type = "HS";
            // 异步返回结果集类型设置
            content.result_type = "";
           //	拉起支付flag-- 0：组合页面  1：h5页面(前提是安装了建行支付工具)
            content.h5_flag = "1";
            //回执报文验签flag-- 1：验签  0：不验签
            content.check_flag = "";
          //	客户姓名  如果传的话，会直接下发
          content.cust_name = "";
            // 	客户证件类型
            content.cust_cert_type = "";
            //  	客户证件号码
            content.cust_cert_no = "";
            //指定绑定记账账户卡号
            content.allocate_cardno = "";
            // 线下消费方式
            content.access_type = "";
            // 备用字段1
            content.backup1 ="";
            // 订单附加信息
            content.order_apd_inf = "";
            // 订单过期时间
            content.order_interval = "";
            // 中断页面地址   
            content.back_shop_url = "";

            request.setBizContent(content);
            try
            {
                // The raw response string is logged and then written to the page as it is, so the
                // browser receives whatever the gateway returned.
                strRet = client.execute<QrcodeGenerateResponseV2>(request, "msgId");
                IcbcCore.LogResult("下单返回报文strRet:" + strRet,typeName);
            }
            catch (System.Net.WebException ex)
            {
                // A WebException from execute is rethrown so that it reaches the outer catch like
                // any other error.
                throw ex;
            }
            //测试时可用此方法查看工行返回报文
            Response.Write(strRet);
        }
        catch(Exception ex)
        {
            // Only the exception message is logged, under the same type name as the inputs, and
            // the user sees a fixed retry prompt.
            IcbcCore.LogResult("下单返回报文ex:" + ex.Message, typeName);
            Response.Write("<span style='color:#FF0000;font-size:20px'>下单失败，请返回重试</span>");
        }
    }
}
