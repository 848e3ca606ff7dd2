/*
 * Builds signed requests for a payment gateway, posts them, and checks the signature on each
 * reply. Each public method fills a string dictionary with settings from SBCore.GetValue, fixed
 * values and its arguments. It computes key_sign with an SBUtil MD5 helper over the fields present
 * at that moment, then adds key_sign, and in some methods further fields that the signature does
 * not cover. The dictionary is logged as JSON and sent by SBUtil.HttpPost to a path under the
 * sb_payInterfaceUrl setting. A reply with return_code "01" is accepted only when its key_sign
 * equals the lower-cased MD5 recomputed over a filtered copy; any other outcome throws
 * NoLogException.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.Web;

namespace SBPayApi
{
    /// <summary>
    /// The class has no fields, so calls share no state and any instance gives the same results;
    /// every setting is read again from SBCore on each call.
    /// </summary>
    public class SBWxPayService
    {

        /// <summary>
        /// Places a payment order and returns the reply fields picked by GetWxParamFilter, but only
        /// after the reply's signature checks out. total_fee goes out as the caller's string,
        /// unchanged.
        /// </summary>
        public Dictionary<string, string> AddOrder(string total_fee, string out_trade_no,
            string body, string strOpenID, string notify_url, string strIp)
        {

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("pay_ver", SBCore.GetValue("sb_version"));
            data.Add("pay_type", SBCore.GetValue("sb_payType"));//支付参数
            data.Add("service_id", "012");
            data.Add("merchant_no", SBCore.GetValue("sb_merchant_no"));
            data.Add("terminal_id", SBCore.GetValue("sb_terminal_id"));
            data.Add("terminal_trace", out_trade_no);
            // Local clock in 24-hour form, so 2 pm gives hour digits 14; the value is taken once
            // and is both sent and signed.
            data.Add("terminal_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
            data.Add("total_fee", total_fee);
            // The signature covers only the eight fields added so far. terminal_ip, open_id,
            // order_body, notify_url, attach and goods_detail are sent but left out of it, so
            // moving any Add above this line changes key_sign.
            String keySign = SBUtil.Md5Encryption(data, true);
            //签名因子
            data.Add("terminal_ip", strIp);
            data.Add("open_id", strOpenID);
            data.Add("order_body", body);
            data.Add("notify_url", notify_url);
            data.Add("attach", "");
            data.Add("goods_detail", "");
            // Added last so it stays out of its own input; Dictionary.Add throws ArgumentException
            // if the key already exists.
            data.Add("key_sign", keySign);

            //调用API接口进行生成订单
            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("支付预下单请求报文:" + reqJson, "扫呗支付类");
            // The dictionary itself is posted; reqJson is built only for the log line above.
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                 + "/pay/100/jspay", data);
            SBCore.LogResult("支付预下单返回报文:" + respons, "扫呗支付类");

            // The reply becomes a flat string-to-string map; every later lookup uses the indexer,
            // which throws KeyNotFoundException when a key is absent.
            Dictionary<string, string> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>;
            // Putting the literal first means a null return_code value compares false instead of
            // throwing, and falls to the retmsg branch.
            if ("01".Equals(respMap["return_code"]))
            {
                String mySign = respMap["key_sign"];
                // The same reply feeds two filters: map is what gets re-signed for checking, param
                // is what the caller receives.
                Dictionary<string, string> map = SBUtil.BuildParamFilter(respMap);
                Dictionary<string, string> param = SBUtil.GetWxParamFilter(respMap);
                //签名因子
                String mySelfSign = SBUtil.Md5Encryption(map, false);
                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    // Unlike the other methods, the caller gets the filtered param, not the whole
                    // reply.
                    return param;
                }
                else
                {
                    throw new NoLogException("验签失败");
                }
            }
            else
            {
                // On a non-"01" code the gateway's retmsg text becomes the exception message.
                throw new NoLogException(respMap["retmsg"].ToString());
            }
        }

        /// <summary>
        /// 通过订单查询
        /// </summary>
        public Dictionary<string, string> OrderQuery(String out_trade_no,
            String strOrderTime)
        {
            // Queries an order's state by terminal_trace and returns the full verified reply.
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("pay_ver", SBCore.GetValue("sb_version"));
            data.Add("pay_type", SBCore.GetValue("sb_payType"));
            data.Add("service_id", "020");
            data.Add("merchant_no", SBCore.GetValue("sb_merchant_no"));//签名因子
            data.Add("terminal_id", SBCore.GetValue("sb_terminal_id"));
            data.Add("terminal_trace", out_trade_no);
            data.Add("terminal_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // Sent as an empty string, and that empty value is part of the signed set.
            data.Add("out_trade_no", "");
            // Signs the eight fields through out_trade_no with Md5Encryp rather than AddOrder's
            // Md5Encryption. pay_trace and pay_time come after key_sign, so they travel unsigned.
            String keySign = SBUtil.Md5Encryp(data, true);
            data.Add("key_sign", keySign);
            // pay_trace repeats the caller's out_trade_no, the same value as terminal_trace.
            data.Add("pay_trace", out_trade_no);
            data.Add("pay_time", strOrderTime);


            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("订单查询请求报文:" + reqJson, "扫呗支付类");
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                    + "/pay/100/query", data);
            SBCore.LogResult("订单查询返回报文:" + respons, "扫呗支付类");

            Dictionary<String, String> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>;
            if ("01".Equals(respMap["return_code"]))
            {
                // The reply is re-signed over the fields chosen by OrderQuerParamFilter, and
                // compared case-sensitively against the lower-cased result.
                String mySign = respMap["key_sign"];
                //签名因子
                String mySelfSign = SBUtil.Md5Encryp(SBUtil.OrderQuerParamFilter(respMap), false);
                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    // The whole map is returned, including return_code and key_sign.
                    return respMap;
                }
                else
                {
                    throw new NoLogException("订单查询验签失败");
                }
            }
            else
            {
                throw new NoLogException(respMap["retmsg"].ToString());
            }
        }


        /// <summary>
        /// 订单退款
        /// </summary>
        public Dictionary<string, string> OrderRefund(String out_trade_no,
            String strOrderTime, String strWxOrderId, String strActualRefundFees)
        {

            // Requests a refund and returns the full verified reply.
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("pay_ver", SBCore.GetValue("sb_version"));
            data.Add("pay_type", SBCore.GetValue("sb_payType"));
            data.Add("service_id", "030");
            data.Add("merchant_no", SBCore.GetValue("sb_merchant_no"));//签名因子
            data.Add("terminal_id", SBCore.GetValue("sb_terminal_id"));
            data.Add("terminal_trace", out_trade_no);
            // Here terminal_time is the caller's strOrderTime, not the current clock as in the
            // other methods, and it is signed as given.
            data.Add("terminal_time", strOrderTime);
            data.Add("refund_fee", strActualRefundFees);
            // The gateway's out_trade_no carries strWxOrderId, while this method's out_trade_no
            // argument goes into terminal_trace.
            data.Add("out_trade_no", strWxOrderId);
            // All nine fields are signed; nothing is added after key_sign except the signature
            // itself.
            String keySign = SBUtil.Md5Encryp(data, true);
            data.Add("key_sign", keySign);




            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("订单退款请求报文:" + reqJson, "扫呗支付类");
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                        + "/pay/100/refund", data);
            SBCore.LogResult("订单退款返回报文:" + respons, "扫呗支付类");

            Dictionary<String, String> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>; ;
            if ("01".Equals(respMap["return_code"]))
            {
                String mySign = respMap["key_sign"];
                //签名因子
                String mySelfSign = SBUtil.Md5Encryp(SBUtil.OrderRefundParamFilter(respMap), false);
                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    return respMap;
                }
                else
                {
                    throw new NoLogException("订单退款验签失败");
                }
            }
            else
            {
                // The failure branch reads return_msg, so a reply lacking that key throws
                // KeyNotFoundException instead of NoLogException.
                throw new NoLogException(respMap["return_msg"].ToString());
            }
        }

        /// <summary>
        /// 订单分账
        /// </summary>
        public Dictionary<string, string> BatchAllocate(string out_trade_no, string strOrderTime)
        {
            // Sends a split request for one trade with a fixed two-entry rule list, and returns
            // the verified reply.
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("pay_ver", "110");
            data.Add("inst_no", "52100023");
            // Guid.ToString() gives 36 characters; removing the four hyphens leaves 32 hex
            // characters, new on every call, so a repeated call carries a different trace_no.
            data.Add("trace_no", Guid.NewGuid().ToString().Replace("-", ""));
            data.Add("account_no_out", "5005210002300320725");
            data.Add("trade_no", out_trade_no);
            // Two entries are built with allocate_amt 1 and 2 and an empty allocate_trace; jm is
            // reassigned so that each entry is a separate object.
            List<pay_rule_list_json> rule_list_json = new List<pay_rule_list_json>();
            pay_rule_list_json jm = new pay_rule_list_json();
            jm.account_in = "5005210002300227304";
            jm.allocate_amt = 1;
            jm.allocate_trace = "";
            rule_list_json.Add(jm);
            jm = new pay_rule_list_json();
            jm.account_in = "5005210002300237326";
            jm.allocate_amt = 2;
            jm.allocate_trace = "";
            rule_list_json.Add(jm);
            // The list becomes one JSON array string, for example
            // [{"account_in":"…","allocate_amt":1,"allocate_trace":""},…], stored as a single text
            // field and signed as text.
            String rule_list_jsons = JsonConvert.SerializeObject(rule_list_json);
            data.Add("rule_list_json", rule_list_jsons);
            // The list field holds just the one trade number passed in.
            data.Add("out_trade_no_list", out_trade_no);
            data.Add("order_body", "");
            data.Add("trans_type", "0");
            data.Add("attach", "");
            data.Add("notify_url", "");
            // Signs every field built so far, including the empty order_body, attach and
            // notify_url.
            String keySign = SBUtil.Md5Encryption(data, true);
            data.Add("key_sign", keySign);


            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("订单查询请求报文:" + reqJson, "扫呗支付类");
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                    + "/order/allocate/batchAllocate", data);
            SBCore.LogResult("订单查询返回报文:" + respons, "扫呗支付类");

            Dictionary<String, String> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>;
            if ("01".Equals(respMap["return_code"]))
            {
                // Verification reuses OrderQuerParamFilter, the same field selection as the order
                // query.
                String mySign = respMap["key_sign"];
                //签名因子
                String mySelfSign = SBUtil.Md5Encryp(SBUtil.OrderQuerParamFilter(respMap), false);
                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    return respMap;
                }
                else
                {
                    throw new NoLogException("订单查询验签失败");
                }
            }
            else
            {
                throw new NoLogException(respMap["retmsg"].ToString());
            }
        }


        /// <summary>
        /// 分账规则电子协议生成
        /// </summary>
        public Dictionary<string, string> GenerateContract()
        {
            // Asks the gateway to generate a split-rule contract from fixed rule data, and returns
            // the verified reply.
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("inst_no", SBCore.GetValue("sb_inst_no"));
            data.Add("trace_no", Guid.NewGuid().ToString().Replace("-", ""));
            data.Add("merchant_no", SBCore.GetValue("sb_merchant_no"));
            data.Add("phone_no", "13000000000");
            data.Add("contract_type", "2");
            // Nesting is a list of rule groups, each holding a rule_no and its own list of rules.
            // Here there is one group, "0001", with a single rule of allocate_scale 3.
            List<rule_list_json> rule_list_json = new List<rule_list_json>();
            List<rules> list = new List<rules>();
            rules rules = new rules();
            rules.account_in = "0000111F4522410";
            rules.allocate_scale = 3;
            list.Add(rules);
            rule_list_json jm = new rule_list_json();
            jm.rules = list;
            jm.rule_no = "0001";
            rule_list_json.Add(jm);
            // Serializes to the form
            // [{"rule_no":"0001","rules":[{"account_in":"…","allocate_scale":3}]}], one string
            // field.
            String rule_list_jsons = JsonConvert.SerializeObject(rule_list_json);
            data.Add("rule_list_json", rule_list_jsons);
            // start_date and end_date are both today's date in yyyyMMdd, read by separate
            // DateTime.Now calls.
            data.Add("start_date", DateTime.Now.ToString("yyyyMMdd"));
            data.Add("end_date", DateTime.Now.ToString("yyyyMMdd"));
            // Only the fields GenerateContractParamFilter keeps are signed, with Md5EncrypMch.
            // key_sign is then added to the full data, which is what gets posted.
            String keySign = SBUtil.Md5EncrypMch(SBUtil.GenerateContractParamFilter(data), true);
            data.Add("key_sign", keySign);

            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("分账规则电子协议生成请求报文:" + reqJson, "扫呗支付类");
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                  + "/order/allocate/generatecontract", data);
            SBCore.LogResult("分账规则电子协议生成返回报文:" + respons, "扫呗支付类");

            Dictionary<String, String> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>;
            if ("01".Equals(respMap["return_code"]))
            {
                String mySign = respMap["key_sign"];
                //签名因子
                String mySelfSign = SBUtil.Md5Encryp(SBUtil.OrderQuerParamFilter(respMap), false);
                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    return respMap;
                }
                else
                {
                    throw new NoLogException("订单查询验签失败");
                }
            }
            else
            {
                throw new NoLogException(respMap["retmsg"].ToString());
            }
        }

        /// <summary>
        /// 电子回单确认签署
        /// </summary>
        public Dictionary<string, string> SignContract()
        {
            // Confirms a contract with fixed verify_no, verify_amt and contract_no values, signing
            // the same way as GenerateContract.
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("inst_no", SBCore.GetValue("sb_inst_no"));
            data.Add("trace_no", Guid.NewGuid().ToString().Replace("-", ""));
            data.Add("merchant_no", SBCore.GetValue("sb_merchant_no"));
            data.Add("verify_no", "123");
            data.Add("verify_amt", "100");
            data.Add("contract_no", "saaa");

            // The filter and hash match GenerateContract, so both requests must keep the field
            // names that filter expects.
            String keySign = SBUtil.Md5EncrypMch(SBUtil.GenerateContractParamFilter(data), true);
            data.Add("key_sign", keySign);

            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("分账规则电子协议生成请求报文:" + reqJson, "扫呗支付类");
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                    + "/order/allocate/signcontract", data);
            SBCore.LogResult("分账规则电子协议生成返回报文:" + respons, "扫呗支付类");

            Dictionary<String, String> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>; ;
            if ("01".Equals(respMap["return_code"]))
            {
                String mySign = respMap["key_sign"];
                //签名因子
                String mySelfSign = SBUtil.Md5Encryp(SBUtil.OrderQuerParamFilter(respMap), false);
                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    return respMap;
                }
                else
                {
                    throw new NoLogException("订单查询验签失败");
                }
            }
            else
            {
                throw new NoLogException(respMap["retmsg"].ToString());
            }
        }


        /// <summary>
        /// 支付同时分账
        /// </summary>
        public Dictionary<string, string> Doallocate(string out_trade_no, string strOrderTime)
        {
            // Requests a split at payment time using fixed strings for the trade, contract and
            // rule fields.
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("pay_ver", SBCore.GetValue("sb_version"));
            data.Add("merchant_no", SBCore.GetValue("sb_merchant_no"));
            data.Add("terminal_id", SBCore.GetValue("sb_terminal_id"));
            data.Add("terminal_trace", out_trade_no);
            data.Add("terminal_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
            data.Add("out_trade_no", "11");
            data.Add("contract_no", "11");
            data.Add("rule_no", "11");
            data.Add("rule_list_json", "11");
            data.Add("order_body", "");
            data.Add("attach", "");
            // All eleven fields are signed, including the empty order_body and attach; unlike
            // AddOrder there is no pay_type.
            String keySign = SBUtil.Md5Encryp(data, true);
            data.Add("key_sign", keySign);

            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("订单查询请求报文:" + reqJson, "扫呗支付类");
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                    + "/order/allocate/doallocate", data);
            SBCore.LogResult("订单查询返回报文:" + respons, "扫呗支付类");

            Dictionary<String, String> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>;
            if ("01".Equals(respMap["return_code"]))
            {
                String mySign = respMap["key_sign"];

                //签名因子
                String mySelfSign = SBUtil.Md5Encryp(SBUtil.OrderQuerParamFilter(respMap), false);

                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    return respMap;
                }
                else
                {
                    throw new NoLogException("订单查询验签失败");
                }
            }
            else
            {
                throw new NoLogException(respMap["retmsg"].ToString());
            }
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        public Dictionary<string, string> Query(string out_trade_no, string strOrderTime)
        {
            // Queries split status at the split query path; it returns the full verified reply.
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("pay_ver", SBCore.GetValue("sb_version"));
            data.Add("merchant_no", SBCore.GetValue("sb_merchant_no"));//签名因子
            data.Add("terminal_id", SBCore.GetValue("sb_terminal_id"));
            data.Add("terminal_trace", out_trade_no);
            data.Add("terminal_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
            data.Add("pay_trace", out_trade_no);
            data.Add("pay_time", strOrderTime);
            data.Add("out_trade_no", "11");
            // Unlike OrderQuery, pay_trace and pay_time are added before this call, so they are
            // inside the signature.
            String keySign = SBUtil.Md5Encryp(data, true);
            data.Add("key_sign", keySign);

            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("订单查询请求报文:" + reqJson, "扫呗支付类");
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                    + "/order/allocate/query", data);
            SBCore.LogResult("订单查询返回报文:" + respons, "扫呗支付类");

            Dictionary<String, String> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>;                ;
            if ("01".Equals(respMap["return_code"]))
            {
                String mySign = respMap["key_sign"];

                //签名因子
                String mySelfSign = SBUtil.Md5Encryp(SBUtil.OrderQuerParamFilter(respMap), false);

                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    return respMap;
                }
                else
                {
                    throw new NoLogException("订单查询验签失败");
                }
            }
            else
            {
                throw new NoLogException(respMap["retmsg"].ToString());
            }
        }

        /// <summary>
        /// 撤销分账
        /// </summary>
        public Dictionary<string, string> Cancel(string out_trade_no, string strOrderTime)
        {
            // Cancels a split. The field set and signing match Query exactly; only the posted path
            // differs.
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("pay_ver", SBCore.GetValue("sb_version"));
            data.Add("merchant_no", SBCore.GetValue("sb_merchant_no"));//签名因子
            data.Add("terminal_id", SBCore.GetValue("sb_terminal_id"));
            data.Add("terminal_trace", out_trade_no);
            data.Add("terminal_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
            data.Add("pay_trace", out_trade_no);
            data.Add("pay_time", strOrderTime);
            data.Add("out_trade_no", "11");
            // Signs the eight fields above, including the caller's strOrderTime as pay_time.
            String keySign = SBUtil.Md5Encryp(data, true);
            data.Add("key_sign", keySign);

            String reqJson = JsonConvert.SerializeObject(data);
            SBCore.LogResult("订单查询请求报文:" + reqJson, "扫呗支付类");
            String respons = SBUtil.HttpPost(SBCore.GetValue("sb_payInterfaceUrl")
                    + "/order/allocate/cancel", data);
            SBCore.LogResult("订单查询返回报文:" + respons, "扫呗支付类");

            Dictionary<String, String> respMap = JsonConvert.DeserializeObject(respons, typeof(Dictionary<string, string>)) as Dictionary<String, String>;
            if ("01".Equals(respMap["return_code"]))
            {
                String mySign = respMap["key_sign"];

                //签名因子
                String mySelfSign = SBUtil.Md5Encryp(SBUtil.OrderQuerParamFilter(respMap), false);

                //验证签名
                if (mySign.Equals(mySelfSign.ToLower()))
                {
                    return respMap;
                }
                else
                {
                    throw new NoLogException("订单查询验签失败");
                }
            }
            else
            {
                throw new NoLogException(respMap["retmsg"].ToString());
            }
        }

    }



    /// <summary>
    /// One rule inside a rule group for GenerateContract. Newtonsoft writes the property names as
    /// JSON keys, and allocate_scale as a JSON number.
    /// </summary>
    public class rules
    {

        public string account_in { get; set; }
        public int allocate_scale { get; set; }

    }

    /// <summary>
    /// A rule group. Serializes as {"rule_no":…, "rules":[…]}, with the property names kept as the
    /// JSON keys.
    /// </summary>
    public class rule_list_json
    {
        public string rule_no { get; set; }
        public List<rules> rules { get; set; }
    }


    /// <summary>
    /// One entry of BatchAllocate's rule list. allocate_amt is an int, so it is written as a bare
    /// JSON number, and an empty allocate_trace is written as "".
    /// </summary>
    public class pay_rule_list_json
    {

        public string account_in { get; set; }
        public int allocate_amt { get; set; }
        public string allocate_trace { get; set; }
    }


}
