/*
 * Builds and signs requests for a payment gateway and trims its replies. HttpPost sends a string
 * dictionary as a JSON body and returns the raw reply text. The Md5 methods join key=value pairs
 * with ampersands, optionally append a secret read through SBCore.GetValue, and return the MD5
 * digest as 32 uppercase hex digits. The filter methods build new dictionaries holding only a
 * fixed list of keys and leave their input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Web.Security;
using Newtonsoft.Json;

namespace SBPayApi
{
    public class SBUtil
    {
        /** post方法 */
        public static string HttpPost(string url, Dictionary<string,string> dic)
        {
            // The dictionary becomes one flat JSON object, e.g. {"a":"1","b":"2"}, with every
            // value sent as a string.
            String jsonStr = JsonConvert.SerializeObject(dic); 
            try
            {
                string result = string.Empty;
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "POST";
                // Eight seconds covers the whole request; a timeout surfaces as a WebException.
                webRequest.Timeout = 8000;
                webRequest.ContentType = "application/json";
                // ContentLength must be the UTF-8 byte count rather than the character count,
                // because each Chinese character takes three bytes in UTF-8.
                byte[] bs = System.Text.Encoding.UTF8.GetBytes(jsonStr);
                webRequest.ContentLength = bs.Length;
                using (Stream reqStream = webRequest.GetRequestStream())
                {
                    reqStream.Write(bs, 0, bs.Length);
                    reqStream.Close();
                }
                // GetResponse throws WebException for non-success status codes as well as for
                // network failures, so the returned text is always the body of a success response.
                var response = (HttpWebResponse)webRequest.GetResponse();
                var responseStream = response.GetResponseStream();
                using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    //读取返回流的内容
                    result = streamReader.ReadToEnd();
                }
                responseStream.Close();
                return result;
            }
            catch (WebException)
            {
                // Network and HTTP errors reach the caller as they are, never as a reply body.
                throw;
            }
        }
        /// <summary>
        /// MD5签名
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="bIsSign"></param>
        /// <returns></returns>
        public static string Md5Encryption(Dictionary<string, string> dic,bool bIsSign)
        {
            StringBuilder sbd = new StringBuilder();
            // ToDictionary copies the pairs without sorting, so the signed string follows the
            // order in which the caller's dictionary enumerates.
            dic = dic.ToDictionary(o => o.Key, p => p.Value);
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                // Pairs whose value is null, empty or whitespace are left out entirely, e.g. {a=1,
                // b=""} contributes only a=1&.
                if (!string.IsNullOrWhiteSpace(kvp.Value))
                {
                    sbd.Append(kvp.Key + "=" + kvp.Value + "&");
                }
               
            }
            string signStr = string.Empty;
            // With bIsSign the trailing ampersand stays and the sb_appkey secret follows, e.g.
            // a=1&b=2&access_token=<key>; otherwise the last ampersand is cut, giving a=1&b=2.
            // With bIsSign false and no surviving pair, the builder is empty and Substring(0, -1)
            // throws ArgumentOutOfRangeException.
            if (bIsSign)
            {
                sbd.Append("access_token=" + SBCore.GetValue("sb_appkey"));
                signStr = sbd.ToString();
            }
            else
            {
                signStr = sbd.ToString().Substring(0, sbd.ToString().Length - 1);
            }
            byte[] hashedByte = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(signStr));
            StringBuilder sign = new StringBuilder();
            foreach (byte b in hashedByte)
            {
                // x2 gives two lowercase hex digits per byte, so the 16-byte digest becomes 32
                // characters, which are then uppercased.
                sign.Append(b.ToString("x2"));
            }
            return sign.ToString().ToUpper();
        }

        /// <summary>
        /// Signs like Md5Encryption except that blank values are kept, so {a=1, b=""} hashes
        /// a=1&amp;b=&amp;access_token=&lt;key&gt;; the two methods give different digests whenever
        /// a value is blank.
        /// </summary>
        public static string Md5Encryp(Dictionary<string, string> dic, bool bIsSign)
        {
            StringBuilder sbd = new StringBuilder();
            dic = dic.ToDictionary(o => o.Key, p => p.Value);
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                sbd.Append(kvp.Key + "=" + kvp.Value + "&");
            }
            string signStr = string.Empty;
            if (bIsSign)
            {
                sbd.Append("access_token=" + SBCore.GetValue("sb_appkey"));
                signStr = sbd.ToString();
            }
            else
            {
                signStr = sbd.ToString().Substring(0, sbd.ToString().Length - 1);
            }
            byte[] hashedByte = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(signStr));
            StringBuilder sign = new StringBuilder();
            foreach (byte b in hashedByte)
            {
                sign.Append(b.ToString("x2"));
            }
            return sign.ToString().ToUpper();
        }
     

        /// <summary>  
        /// 过滤签名  
        /// </summary>  
        /// <param name="dic"></param>  
        /// <returns></returns>  
        public static Dictionary<string, string> BuildParamFilter(Dictionary<string, string> dic)
        {
            // Keeps only the eleven listed reply fields and drops key_sign and anything else.
            // Matching is exact and case-sensitive, and since source keys are unique, Add never
            // meets a duplicate.
            Dictionary<string, string> ndic = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                if (kvp.Key == "return_code")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "return_msg")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "result_code")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "pay_type")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "merchant_name")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "merchant_no")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_id")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_trace")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_time")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "total_fee")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "out_trade_no")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
            }
            return ndic;
        }

        public static Dictionary<string, string> GetWxParamFilter(Dictionary<string, string> dic)
        {
            // Keeps six keys and renames one: a package_str entry appears in the result as
            // package, while a source entry already named package is dropped.
            Dictionary<string, string> ndic = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                if (kvp.Key == "appId")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "timeStamp")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "nonceStr")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "package_str")
                {
                    ndic.Add("package", kvp.Value);                  
                }
                if (kvp.Key == "signType")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "paySign")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
              
            }
            return ndic;
        }


        /// <summary>
        /// Same fields as BuildParamFilter plus end_time, twelve keys in all.
        /// </summary>
        public static Dictionary<string, string> OrderQuerParamFilter(Dictionary<string, string> dic)
        {
            Dictionary<string, string> ndic = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                if (kvp.Key == "return_code")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "return_msg")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "result_code")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "pay_type")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "merchant_name")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "merchant_no")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_id")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_trace")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_time")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "total_fee")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }

                if (kvp.Key == "end_time")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
              
                if (kvp.Key == "out_trade_no")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
            }
            return ndic;
        }

        /// <summary>
        /// Like the query filter but with refund_fee and out_refund_no in place of total_fee,
        /// thirteen keys in all.
        /// </summary>
        public static Dictionary<string, string> OrderRefundParamFilter(Dictionary<string, string> dic)
        {
            Dictionary<string, string> ndic = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                if (kvp.Key == "return_code")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "return_msg")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "result_code")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "pay_type")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "merchant_name")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "merchant_no")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_id")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_trace")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "terminal_time")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "refund_fee")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }

                if (kvp.Key == "end_time")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }

                if (kvp.Key == "out_trade_no")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
                if (kvp.Key == "out_refund_no")
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
            }
            return ndic;
        }

        public static string Md5EncrypMch(Dictionary<string, string> dic, bool bIsSign)
        {
            // A null or empty dictionary yields an empty string instead of a digest, so the result
            // is not always 32 characters.
            if (dic == null || dic.Count == 0)
            {
                return "";
            }
            StringBuilder sbd = new StringBuilder();       
            // Unlike the other signing methods, pairs are sorted by key with the default string
            // comparer and blank values are kept, e.g. {b=2, a=1} becomes a=1&b=2&.
            dic = dic.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                sbd.Append(kvp.Key + "=" + kvp.Value.ToString() + "&");
            }
            string signStr = string.Empty;
            string logStr = string.Empty;
            if (bIsSign)
            {
                // The log copy shows *** in place of the sb_inst_no_key secret, while the hashed
                // string ends in the real value, e.g. a=1&b=2&key=<secret>.
                logStr = sbd.ToString() + "key=***";
                sbd.Append("key=" + SBCore.GetValue("sb_inst_no_key"));
                signStr = sbd.ToString();
            }
            else
            {
                signStr = sbd.ToString().Substring(0, sbd.ToString().Length - 1);
                logStr = signStr;
            }
            byte[] hashedByte = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(signStr));

            // Every call logs through SBCore.LogResult, so signing needs the sb_log_id setting as
            // well as sb_inst_no_key.
            SBCore.LogResult("分账规则电子协议生成签名前:" + logStr, "扫呗支付类");
            StringBuilder sign = new StringBuilder();
            foreach (byte b in hashedByte)
            {
                sign.Append(b.ToString("x2"));
            }
            return sign.ToString().ToUpper();
        }

        /// <summary>
        /// Drops contract_type and every blank value, and copies the rest unchanged except
        /// rule_list_json.
        /// </summary>
        public static Dictionary<string, string> GenerateContractParamFilter(Dictionary<string, string> dic)
        {
            Dictionary<string, string> ndic = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                // Keys are lowercased only for comparison, so CONTRACT_TYPE is dropped too, and
                // copied keys keep their original casing.
                if (kvp.Key.ToLower() == "contract_type")
                {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(kvp.Value.ToString()))
                {
                    continue;
                }
                if (kvp.Key.ToLower() == "rule_list_json")
                {
                    if (!string.IsNullOrWhiteSpace(kvp.Value))
                    {
                        // The value is serialized as a JSON string, not parsed, so it gains
                        // surrounding quotes and escaped inner quotes, e.g. [{"a":1}] becomes
                        // "[{\"a\":1}]".
                        ndic.Add(kvp.Key, JsonConvert.SerializeObject(kvp.Value));
                    }
                   
                }
                else
                {
                    ndic.Add(kvp.Key, kvp.Value);
                }
              
            }
            return ndic;
        }
    }
   
}
