/*
 * Builds a split-configuration request, signs it and posts it to a remote endpoint on every page
 * load, logging what is sent and what comes back. The request fields are serialized to JSON and
 * signed with an RSA private key over SHA256. That JSON and its signature are then wrapped, with
 * the system id, in a second JSON envelope for posting.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Collections.Generic;
using GalleVio;
using Newtonsoft.Json.Linq;

public partial class Phone_GalleVioSet: System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        string strGalleVioPrivateKey = GalleVioCore.GetValue("gallevio_private_key");
        string strGalleVioPublicKey = GalleVioCore.GetValue("gallevio_public_key");
        string strNotifyUrl = "virgo://" + ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("gallevio_notify_url");
        string strReturnUrl = ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("gallevio_pay_url");
        string strFeeType = ConfigHelper.GetValue("FeeType");   //FIN_EXP 由商户扣，RCV_EXP  由分账对象扣

        string url = "https://spin.cloudpnr.com/ssproxy/addMerSplitConfig";

        string strSysId = GalleVioCore.GetValue("gallevio_sysId");
        string strMerId = GalleVioCore.GetValue("gallevio_merId");
        string strProId = GalleVioCore.GetValue("gallevio_proId");
        string strRatio = GalleVioCore.GetValue("gallevio_ratio");
        string strReqSeqId = GalleVioCore.GetValue("gallevio_req_seq_id");

        //参与签名的字符串：
        SortedDictionary<string, object> varList = new SortedDictionary<string, object>();

        // Keys are kept sorted, so the JSON field order, and therefore the signed text, does not
        // depend on the order of these Add calls; a repeated key would throw.
        varList.Add("req_seq_id", strReqSeqId);
        // The date comes from the server's local clock as eight digits: year, month, day.
        string strReqDate = System.DateTime.Now.ToString("yyyyMMdd");
        varList.Add("req_date", strReqDate);
        varList.Add("product_id", strProId);
        varList.Add("gallevio_id", strMerId);
        varList.Add("rule_origin", "01");
        varList.Add("repeal_flag", "Y");
        varList.Add("refund_flag", "Y");
        varList.Add("div_flag", "Y");
        varList.Add("apply_ratio", strRatio);
        varList.Add("start_type", "0");
        // The empty value is still serialized as "" and so is part of the signed text.
        varList.Add("async_return_url", "");

        string strJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(varList);
        // The signature covers this exact JSON string, which is then embedded unchanged as a
        // string value under "data", letting the receiver check the same text.
        string sign = RsaUtils.sign(strGalleVioPrivateKey, strJsonData, "SHA256");

        SortedDictionary<string, string> varList2 = new SortedDictionary<string, string>();
        varList2.Add("data", strJsonData);
        varList2.Add("sign", sign);
        varList2.Add("sys_id", strSysId);
        varList2.Add("sign_type", "RSA2");

        // Four entries were just added, so Count is not zero here and the serialize branch is
        // taken.
        string strJsonData2 = (varList2.Count == 0) ? "" : Newtonsoft.Json.JsonConvert.SerializeObject(varList2);
        GalleVioCore.LogResult("strJsonData商户分账配置报文请求：" + strJsonData2, "汇付天下支付类");

        // The reply is only logged as raw text, not parsed.
        string strResult = UtilHelper.GetPostRSA2(url, strProId, strJsonData2);
        GalleVioCore.LogResult("商户分账配置报文返回：" + strResult, "汇付天下支付类");

    }

}
