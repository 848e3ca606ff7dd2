/*
 * Starts a payment for one fee record. It reads openid and feiid from the query string, looks up
 * the stored debit total for that feiid, rounds it to two decimals and logs the inputs. It then
 * fills a key-sorted parameter set from zfb.Config values and the order fields, passes it to
 * zfb.Submit.BuildRequest as a GET request, and writes the returned HTML into the response before
 * logging it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ALRITOR.DORRIVIO.common
{
    public partial class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string openid = Request.QueryString["openid"];
            string total = new DAL().GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", Request.QueryString["feiid"]);//金额取订单所存，不取页面所传
            decimal fee = decimal.Parse(total);
            string lfee = (fee * 1).ToString();
            // decimal.Round rounds to even by default, so a stored 12.345 becomes 12.34 and 12.355
            // becomes 12.36.
            lfee = decimal.Round(decimal.Parse(lfee), 2).ToString();
            string feiid = Request.QueryString["feiid"];
           
            zfb.Core.LogResult("openid:" + openid);
            zfb.Core.LogResult("total_fee:" + lfee);
            zfb.Core.LogResult("feiid:" + feiid);
            //请求业务参数详细
            //标准支付


            string out_trade_no = feiid;
            string subject = ConfigHelper.GetValue("FeeType");
            string total_fee = lfee;
            string show_url = "";
            string body = openid;
            //构造要请求的参数数组，无需改动
            SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
            // The SortedDictionary keeps keys sorted whatever order they are added in, and Add
            // throws if a key is added twice.
            sParaTemp.Add("partner", zfb.Config.partner);
            sParaTemp.Add("seller_id", zfb.Config.seller_id);

            sParaTemp.Add("_input_charset", zfb.Config.input_charset.ToLower());
            sParaTemp.Add("service", zfb.Config.service);
            sParaTemp.Add("payment_type", zfb.Config.payment_type);
            sParaTemp.Add("notify_url", zfb.Config.notify_url);
            sParaTemp.Add("return_url", zfb.Config.return_url);

            sParaTemp.Add("out_trade_no", out_trade_no);
            sParaTemp.Add("subject", subject);
            sParaTemp.Add("total_fee", total_fee);

            sParaTemp.Add("show_url", show_url);
            sParaTemp.Add("body", body);
            string sHtmlText = zfb.Submit.BuildRequest(sParaTemp, "get", "确认");
            Response.Write(sHtmlText);
            zfb.Core.LogResult(sHtmlText);
        
        }
    }
}
