using System;
using System.Web;

namespace SBPayApi
{
    /// <summary>
    /// Holds one payment notification; every field, amounts included, is a string exactly as sent,
    /// so callers must parse fee values themselves.
    /// </summary>
    [Serializable]
    public class NofifyModel
    {
        public string attach { get; set; }//原样返回信息
        public string channel_trade_no { get; set; }//渠道订单号
        public string end_time { get; set; }//回调通知时间
        public string key_sign { get; set; }//签名
        public string merchant_name { get; set; }//商户名称
        public string merchant_no { get; set; }//商户号
        public string out_trade_no { get; set; }//外部订单号
        public string pay_type { get; set; }//支付方式: wx-微信正扫 wx_wap-微信手机网页 wx_jsapi-微信公共号 wx_xcx_jsapi -微信小程序 wx_app-微信APP 
                                            //                    alipay-支付宝正扫 alipay_wap-支付宝手机网页 alipay_jsapi-支付宝服务窗 alipay_app-支付宝APP
        public string receipt_fee { get; set; }// 实收金额（单位：分） (选填)
        public string result_code { get; set; }// SUCCESS/FAIL
        public string return_code { get; set; }// SUCCESS/FAIL
        public string return_msg { get; set; }//返回信息
        public string terminal_id { get; set; }//终端号
        public string terminal_time { get; set; }//请求时间
        public string terminal_trace { get; set; }//终端流水号
        /// <summary>
        /// Amounts are in fen, so 1000 means 10.00 yuan; receipt_fee may be absent while total_fee
        /// is set.
        /// </summary>
        public string total_fee { get; set; }//订单总金额（单位：分）
        public string user_id { get; set; }//用户标识
    }
}
