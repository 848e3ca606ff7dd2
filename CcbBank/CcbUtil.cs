/*
 * Prepares CCB request text for signing: parameters lose Sign_Inf and empty values, and are joined
 * as sorted key=value pairs. That text is then signed or checked with SHA256withRSA through
 * GalleVio.RsaUtils; posting goes through UtilHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CcbBank
{
    public class CcbUtil
    {
        /// <summary>
        /// 除去签名及空值参数
        /// </summary>
        public static Dictionary<string, object> BuildParamFilter(Dictionary<string, object> param)
        {
            return param.Where(p => p.Key != "Sign_Inf" && p.Value != null && Convert.ToString(p.Value) != "")
                .ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// 按参数名排序拼接成 key=value&amp;key=value 的待签名字符串，列表等对象取其JSON
        /// </summary>
        public static string BuildParamStr(Dictionary<string, object> param)
        {
            // Strings and value types go through Convert.ToString, so a decimal 12.5 is written in
            // the current culture's format. Lists and other objects become JSON, so an empty list
            // gives [].
            List<string> list = param.Select(p => p.Key + "=" + (p.Value is string || p.Value is ValueType ? Convert.ToString(p.Value) : JsonConvert.SerializeObject(p.Value))).ToList();
            // The whole key=value strings are sorted, not the keys. So when one key is a prefix of
            // another, the = sign (0x3D) is compared: A1=2 comes before A=1 because '1' is 0x31.
            list.Sort(string.CompareOrdinal);
            return string.Join("&", list);
        }

        /// <summary>
        /// SHA256WithRSA签名
        /// </summary>
        public static string signWithRSASHA256(string data, string privKey, string charset)
        {
            return GalleVio.RsaUtils.sign(privKey, data, "SHA256");
        }

        /// <summary>
        /// SHA256WithRSA验签
        /// </summary>
        public static bool verifySHA256(string data, string sign, string pubKey, string charset)
        {
            // The argument order differs from RsaUtils.verfySign, which takes the key, then the
            // signature, then the data.
            return GalleVio.RsaUtils.verfySign(pubKey, sign, data, "SHA256", charset);
        }

        /// <summary>
        /// 以JSON报文POST请求
        /// </summary>
        public static string GetPost(string url, string json)
        {
            return UtilHelper.GetPostStr(url, json);
        }
    }
}
