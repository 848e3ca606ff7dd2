using System.Web.UI;

namespace ALRITOR.DORRIVIO.business
{
    /// <summary>
    /// 公众号JSAPI支付：发起支付的页面、用户openid、金额（分）和订单编号
    /// </summary>
    public class JsApiPay
    {
        public string openid { get; set; }

        /// <summary>
        /// 金额，单位分
        /// </summary>
        public int total_fee { get; set; }

        /// <summary>
        /// 缴费订单编号
        /// </summary>
        public string total_Id { get; set; }

        /// <param name="page">发起支付的页面</param>
        public JsApiPay(Page page)
        {
        }
    }
}
