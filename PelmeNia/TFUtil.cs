/*
 * Builds the MD5 signatures used with the payment gateway. Parameters are filtered with
 * BuildParamFilter, joined in key order into "k=v&k=v" with BuildParamStr or BuildOrderParamStr,
 * and then hashed by MD5Encrypt with the app key appended. signParam and validSign wrap these
 * steps. validSign removes "sign" from the caller's dictionary and adds "key", so it changes that
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
namespace PelmeNia
{
    public class TFUtil
    {
        /// <summary>
        /// 构造签名字符集
        /// </summary>
        public static Dictionary<string, object> BuildParamFilter(Dictionary<string, object> param)
        {
            // Returns a new dictionary and leaves the input unchanged.
            var dic = new Dictionary<string, object>();
            foreach (var kv in param)
            {
                // Key matching is case-insensitive. For example, {a:"1", Sign:"x", b:" "} becomes
                // {a:"1"}, because blank values are dropped along with sign and sign_type.
                if (!kv.Key.ToLower().Equals("sign")
                    && !kv.Key.ToLower().Equals("sign_type")
                    && !string.IsNullOrWhiteSpace(kv.Value.ToString()))
                {
                    dic.Add(kv.Key, kv.Value);
                }
            }
            return dic;
        }

        /// <summary>
        /// 签名格式字符串构造(key值自然排序)
        /// </summary>
        public static string BuildParamStr(Dictionary<string, object> param)
        {
            if (null == param || param.Count == 0)
            {
                return "";
            }
            // Sorting by key gives a stable string to hash. For example, {b:2, a:1} gives
            // "a=1&b=2". The last step removes the final '&'.
            var dic = param.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            StringBuilder sb = new StringBuilder();
            foreach (var kv in dic)
            {
                sb.Append(kv.Key).Append("=").Append(kv.Value).Append("&");
            }
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }

        ///<summary>
        ///订单查询签名格式-业务层返回的return_url与returnSerNo值按照固定排序
        ///</summary>
        public static string BuildOrderParamStr(Dictionary<string, object> param)
        {
            if (null == param || param.Count == 0)
            {
                return "";
            }
            // The placeholder goes where return_url falls in key order. After the loop it is
            // replaced by "returnSerNo=..&return_url=..&" when both keys exist, or by ""
            // otherwise. For example, {a:1, return_url:u, returnSerNo:s, z:9} gives
            // "a=1&returnSerNo=s&return_url=u&z=9".
            var dic = param.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            StringBuilder sb = new StringBuilder();
            var sbReturn = new StringBuilder();
            var sbReturn2 = new StringBuilder();
            foreach (var kv in dic)
            {
                if (kv.Key == "return_url"
                    || kv.Key == "returnSerNo")
                {
                    if (kv.Key == "return_url")//固定排序--写在最前面 但不参与组装
                    {
                        // If returnSerNo is missing, the placeholder is replaced by the empty
                        // sbReturn2, so return_url is left out as well.
                        sb.Append("#固定排序#");
                        sbReturn.Append(kv.Key).Append("=").Append(kv.Value).Append("&");
                    }
                    if (kv.Key == "returnSerNo")//固定排序--写在最前面 但不参与组装
                    {
                        // If return_url is missing, no placeholder is written, so returnSerNo
                        // never reaches the result.
                        sbReturn2.Append(kv.Key).Append("=").Append(kv.Value).Append("&");
                    }
                }
                else
                {
                    sb.Append(kv.Key).Append("=").Append(kv.Value).Append("&");
                }
            }
            //此处追加业务层返回的return_url与returnSerNo值
            if (!string.IsNullOrWhiteSpace(sbReturn.ToString()) && !string.IsNullOrWhiteSpace(sbReturn2.ToString()))
            {
                sbReturn2.Append(sbReturn);
            }
            sb.Replace("#固定排序#", sbReturn2.ToString());

            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }
        /// <summary>
        /// 生成签名(按字母自然排序)
        /// </summary>
        /// <param name="param">Dictionary 类型</param>
        /// <returns>md5签名串</returns>
        public static string signParam(Dictionary<string, object> param, string appkey)
        {
            if (null == param || param.Count == 0)
            {
                return "";
            }
            
            // Null or empty input gives "". Otherwise the filter, sort-and-join and hash steps run
            // in that order.
            return MD5Encrypt(BuildParamStr(BuildParamFilter(param)), appkey);
        }

        /// <summary>
        /// 校验支付平台给商户返回的同步调用链接和异步消息是否正确
        /// </summary>
        /// <param name="param">支付平台返回过来的信息</param>
        /// <returns>true，校验正确;false，校验失败</returns>
        public static bool validSign(Dictionary<string, object> param, string appkey)
        {
            //验签(支付平台返回的param)
            //1.取传入的sign值
            string _signValue = param["sign"].ToString();
            //2.取sign之外的参数
            param.Remove("sign");
            //3.将key参数加入到param中
            param.Add("key",appkey);
            
            //4.正式验签
            return MD5Encrypt(BuildParamStr(param), appkey).ToLower().Equals(_signValue.ToLower());

        }
        public static string ObjectToJson(object o)
        {
            return JsonConvert.SerializeObject(o);
        }
        /// <summary>
        /// md5加密 
        /// </summary>
        /// <param name="strText">明文</param>
        /// <param name="appKey">密钥</param>
        public static string MD5Encrypt(string strText, string appKey)
        {
            // The key is appended to the text with no separator before hashing. The bytes are
            // UTF-8.
            MD5 md5 = new MD5CryptoServiceProvider();
            //计算md5签名串
            byte[] result = md5.ComputeHash(Encoding.UTF8.GetBytes(strText+appKey));
            // BitConverter gives uppercase hex pairs joined by '-'. Removing the dashes leaves a
            // 32-character uppercase string.
            return BitConverter.ToString(result).Replace("-", "");
        }

    }
}
