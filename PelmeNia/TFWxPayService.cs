/*
 * Calls the payment gateway to place an order, confirm a WeChat payment and query an order. Each
 * public method fills a parameter dictionary from its arguments and appSettings read with
 * TFCore.GetValue. It then hands that dictionary to DoRequest or, for queries, DoOrderRequest.
 * Both filter out blank parameters, sign with MD5 using "tf_appkey", add sign and sign_type, post
 * the JSON, log the request and reply, and check the reply's signature. A reply comes back as a
 * dictionary only when retCode is "0000" and the signature matches. Anything else throws
 * NoLogException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace PelmeNia
{
    /// <summary>
    /// 微信pos下单类
    /// </summary>
    public class TFWxPayService
    {
        /// <summary>
        /// 统一下单API说明
        /// </summary>
        public Dictionary<string, object> Order(string total_fee, string out_trade_no, string subject, string body, string strIp, string strOpenID, string notify_url, string return_url, string remark, string strFITEMTYPE, string strParmArr)
        {
            // The endpoint URL comes from appSettings, so a missing "tf_orderUrl" gives an empty
            // URL.
            string interfaceUrl = TFCore.GetValue("tf_orderUrl");
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("service", "reservate_service");//接口服务名称
            param.Add("service_version", TFCore.GetValue("tf_version"));//接口服务版本
            param.Add("input_charset", "UTF-8");//编码格式
            param.Add("partner", TFCore.GetValue("tf_partner"));//合作者商户号

            param.Add("out_trade_no", out_trade_no);//商户网站唯一订单号
            param.Add("subject", subject);//商品名称
            param.Add("show_url", TFCore.GetValue("DomainUrl") + TFCore.GetValue("tf_pro_url"));//商品展示网址
            param.Add("body", body);//商品描述
            param.Add("total_fee", total_fee);//交易金额
            // fee_type is an int, so its ToString is "1". It passes the blank filter and is
            // serialized as a JSON number.
            param.Add("fee_type", 1);//币种固定为1
            param.Add("spbill_create_ip", strIp);//终端ip
            // This and the other parameters set to "" are dropped by BuildParamFilter in
            // DoRequest, so they are neither signed nor sent.
            param.Add("time_start", "");//交易起始时间
            param.Add("time_expire", "");//交易结束时间
            param.Add("transport_fee", "");//物流费用
            param.Add("product_fee", "");//商品费用
            param.Add("attach", "");//商户附加信息
            param.Add("notify_url", notify_url);//服务器异步通知页面路径
            param.Add("return_url", return_url);//页面跳转同步通知页面路径
            param.Add("deliveryaddr", "");//收货地址
            param.Add("trade_mode", "");//交易模式

            string tf_isProrateAccUse = TFCore.GetValue("tf_IsProrateAccUse");
            // Splitting is on only when the setting is exactly "0". A blank or missing setting
            // counts as "1", which means no split.
            tf_isProrateAccUse = string.IsNullOrWhiteSpace(tf_isProrateAccUse) ? "1" : tf_isProrateAccUse;//默认1
            //分账串
            List<TFPay_acct_infosItem> tfPayAcctInfosItemArr = new List<TFPay_acct_infosItem>();
            if (tf_isProrateAccUse == "0") //是否启用分账方案 0:启用  1:不启用
            {
                // strParmArr must be a JSON array of TFPay_acct_infosItem. The JSON literal null
                // deserializes to null and is rejected just below.
                tfPayAcctInfosItemArr = JsonConvert.DeserializeObject<List<TFPay_acct_infosItem>>(strParmArr);//获取交易分账项
                if (tfPayAcctInfosItemArr == null)
                {
                    throw new NoLogException("请传入分帐串");
                }


                string accounts = string.Empty;
                //拼接组合
                foreach (var p in tfPayAcctInfosItemArr)
                {
                    // With more than one item, each one adds "id^amount^name^orderNo_code#". For
                    // example, items (A,10,n1,c1) and (B,5,n2,c2) on order O1 give
                    // "A^10^n1^O1_c1#B^5^n2^O1_c2" after the trailing '#' is trimmed.
                    if (tfPayAcctInfosItemArr.Count > 1)
                    {
                        accounts += p.gallevio_id + "^" + p.div_amt + "^" + p.fz_name + "^" + out_trade_no + "_" + p.fz_code + "#";//拼成一个串值

                    }
                    else
                    {
                        // A single item sends its account as subpartner and sends no split
                        // details.
                        param.Add("subpartner", p.gallevio_id);//分账的子账户 汇付编号
                    }

                }
                // An empty array "[]" ends up in the else branch, so it sends neither subpartner
                // nor split details.
                if (tfPayAcctInfosItemArr.Count > 1)
                {
                    accounts = accounts.TrimEnd('#');
                    TFCore.LogResult("请求分帐串:" + accounts, "天府支付类");

                    param.Add("trade_details", accounts);//交易分账
                    // batch_num is the item count as an int, so it is never blank and always
                    // survives the filter.
                    param.Add("batch_num", tfPayAcctInfosItemArr.Count);//分账记录总条数

                }
                else
                {
                    param.Add("batch_num", "");//分账记录总条数
                    param.Add("trade_details", "");//交易分账
                }
            }
            else//不分帐
            {
                // Without splitting, subpartner comes from appSettings, and the blank batch fields
                // are filtered out before sending.
                param.Add("subpartner", TFCore.GetValue("tf_subpartner"));//分账的子账户 汇付编号
                param.Add("batch_num", "");//分账记录总条数
                param.Add("trade_details", "");//交易分账
            }
            
            param.Add("mobile", "");//交易手机号
            param.Add("biz_type", "");//直接支付类型
            param.Add("limit_pay", "");//限定支付方式
            param.Add("discount", "");//优惠折扣
            param.Add("remark", remark);//保留字段
            param.Add("device_info", "");
          
            // The caller's OpenID is sent as outmemberno.
            param.Add("outmemberno", strOpenID);
            param.Add("channel_details", "");//交易渠道附加参数
            param.Add("trans_channel", "");//交易渠道

            // Order replies go through DoRequest, which builds the plain key-order signature
            // string.
            return DoRequest(param, interfaceUrl);
        }

        /// <summary>
        /// 微信确认付款API接口说明
        /// </summary>
        public Dictionary<string, object> Pay(string transactionId, string strOpenID)
        {
            // The endpoint and subAppid come from the "tf_payUrl" and "APPID" settings.
            string interfaceUrl = TFCore.GetValue("tf_payUrl");
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("service", "setConfirmPaymentParam");//设置支持支付配置接口名
            param.Add("partner", TFCore.GetValue("tf_partner"));//合作者商户号
            param.Add("outmemberno", strOpenID);//系统用户号
            param.Add("transactionId", transactionId);//资金系统交易号

            //非必填
            param.Add("channelDetails", "");//交易渠道

            param.Add("showDefaultType", "1");//支付方式是否默认 0默认 1不默认
            param.Add("payType", "1");//支付类型 1 微信
            param.Add("subAppid", TFCore.GetValue("APPID"));//微信公众平台分配的账号

            param.Add("service_version", TFCore.GetValue("tf_version"));//接口服务版本
            param.Add("input_charset", "UTF-8");//编码格式




            // channelDetails is "" and is therefore removed by the filter before signing.
            return DoRequest(param, interfaceUrl);
        }

        /// <summary>
        /// 订单查询接口
        /// </summary>
        public Dictionary<string, object> OrderQuery(string strOut_trade_no)
        {
            string interfaceUrl = TFCore.GetValue("tf_orderQueryUrl");
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("service", "query_order_service");//接口服务名称
            param.Add("partner", TFCore.GetValue("tf_partner"));//合作者商户号
            param.Add("subpartner", TFCore.GetValue("tf_subpartner"));//分账的子账户 汇付编号
            param.Add("out_trade_no", strOut_trade_no);//商户网站唯一订单号
            // Blank, so it is dropped, and the query is identified by out_trade_no alone.
            param.Add("transaction_id", "");//天付宝交易流水号
            param.Add("service_version", TFCore.GetValue("tf_version"));//接口服务版本
            param.Add("input_charset", "UTF-8");//编码格式


            // Query replies are checked with the fixed return_url and returnSerNo ordering, so
            // they use DoOrderRequest.
            return DoOrderRequest(param, interfaceUrl);
        }







        /// <summary>
        /// Adds sign and sign_type only after the signature string is built from the filtered
        /// parameters, so neither field takes part in its own hash.
        /// </summary>
        private Dictionary<string, object> DoRequest(Dictionary<string, object> param, string strInterfaceUrl)
        {
            //1.二次构造参数
            var paramFilter = TFUtil.BuildParamFilter(param);
            //2.参数排序
            var strSign = TFUtil.MD5Encrypt(TFUtil.BuildParamStr(paramFilter), TFCore.GetValue("tf_appkey"));
            //3.获得签名
            paramFilter.Add("sign", strSign);
            //4.增加签名参数
            paramFilter.Add("sign_type", "MD5");  //签名类型

            string reqJson = JsonConvert.SerializeObject(paramFilter);
            TFCore.LogResult("下单请求报文:" + reqJson, "天府支付类");
            String replyValue = TFHttpUtil.GetPost(strInterfaceUrl, reqJson);
            TFCore.LogResult(strInterfaceUrl + "请求返回数据:" + replyValue, "天府支付类");
            // The reply is read as a flat dictionary. Key lookups below are case-sensitive:
            // "retCode", "sign" and "retmsg".
            Dictionary<string, object> repJo = (Dictionary<string, object>)JsonConvert.DeserializeObject(replyValue, typeof(Dictionary<string, object>));
            //简单判断是否通信成功
            if ("0000".Equals(repJo["retCode"]))
            {

                //5.返回的数据进行校验
                string retSign = repJo["sign"].ToString();
                // The reply signature is recomputed over every remaining field, blanks included,
                // because this path does not run BuildParamFilter.
                repJo.Remove("sign");
                repJo.Remove("sign_type");
                string retSignStr = TFUtil.MD5Encrypt(TFUtil.BuildParamStr(repJo), TFCore.GetValue("tf_appkey"));
                // MD5Encrypt returns uppercase hex that is lowercased here. The check passes only
                // when the gateway's sign is the same digest in lowercase.
                if (retSign.Equals(retSignStr.ToLower()))
                {
                    return repJo;
                }
                else
                {
                    throw new NoLogException("验签失败");
                }

            }
            // Any retCode other than the string "0000" throws, with the gateway's retmsg as the
            // message.
            throw new NoLogException(repJo["retmsg"].ToString());
        }

        private Dictionary<string, object> DoOrderRequest(Dictionary<string, object> param, string strInterfaceUrl)//订单查询请求接口
        {
            //1.二次构造参数
            var paramFilter = TFUtil.BuildParamFilter(param);
            //2.参数排序
            var strSign = TFUtil.MD5Encrypt(TFUtil.BuildParamStr(paramFilter), TFCore.GetValue("tf_appkey"));
            //3.加签
            paramFilter.Add("sign", strSign);
            //4.增加签名参数
            paramFilter.Add("sign_type", "MD5");  //签名类型

            string reqJson = JsonConvert.SerializeObject(paramFilter);
            TFCore.LogResult("订单查询请求报文:" + reqJson, "天府支付类");
            String replyValue = TFHttpUtil.GetPost(strInterfaceUrl, reqJson);
            TFCore.LogResult(strInterfaceUrl + "订单查询请求返回数据:" + replyValue, "天府支付类");
           
       
            Dictionary<string, object> repJo = (Dictionary<string, object>)JsonConvert.DeserializeObject(replyValue, typeof(Dictionary<string, object>));
            //简单判断是否通信成功
            if ("0000".Equals(repJo["retCode"]))
            {

                //5.返回的数据进行校验
                string retSign = repJo["sign"].ToString();
                repJo.Remove("sign");
                repJo.Remove("sign_type");
                // Unlike DoRequest, the reply is filtered for blanks and put in order by
                // BuildOrderParamStr before hashing.
                string retSignStr = TFUtil.MD5Encrypt(TFUtil.BuildOrderParamStr(TFUtil.BuildParamFilter(repJo)), TFCore.GetValue("tf_appkey"));
                if (retSign.Equals(retSignStr.ToLower()))
                {
                    return repJo;
                }
                else
                {
                    throw new NoLogException("验签失败");
                }

            }

            // A failed query throws with the gateway's retmsg as the message.
            throw new NoLogException(repJo["retmsg"].ToString());
        }







    }
}
