/*
 * Places a CCB order through CcbWxPayService.CreateOrder and returns the cashier URL from its
 * reply. The subject is passed as both description fields and the unused arguments get empty
 * strings.
 */
using System;
using System.Collections.Generic;

namespace CcbBank
{
    /// <summary>
    /// 建行龙支付：经建行聚合支付统一下单，取收银台地址
    /// </summary>
    public class CcbLongPayService
    {
        /// <summary>
        /// 下单，返回收银台地址
        /// </summary>
        /// <param name="total_fee">金额（元，两位小数）</param>
        /// <param name="out_trade_no">缴费订单编号</param>
        /// <param name="subject">费用类型</param>
        public string CreateOrder(string total_fee, string out_trade_no, string subject, string notify_url, string return_url, string strIp)
        {
            // 龙支付不分账：分账串为空列表
            Dictionary<string, object> result = new CcbWxPayService().CreateOrder(total_fee, out_trade_no, subject, subject,
                strIp, "", notify_url, return_url, "", "", "[]");
            // A reply without Cshdk_Url makes the lookup throw KeyNotFoundException; a null value
            // there becomes an empty string.
            return Convert.ToString(result["Cshdk_Url"]);
        }
    }
}
