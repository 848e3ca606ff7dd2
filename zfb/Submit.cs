/*
 * Builds an HTML form that posts payment parameters to the gateway set in Config. BuildRequest
 * drops empty values and any incoming sign or sign_type, signs the remaining pairs with Md5 plus
 * Config.key, then writes every pair as a hidden input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace zfb
{
    /// <summary>
    /// 支付宝请求提交：签名并构造提交到网关的表单
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 构造签名后的表单HTML
        /// </summary>
        /// <param name="sParaTemp">请求参数</param>
        /// <param name="strMethod">提交方式 get/post</param>
        /// <param name="strButtonValue">确认按钮文字</param>
        public static string BuildRequest(SortedDictionary<string, string> sParaTemp, string strMethod, string strButtonValue)
        {
            //除去空值和签名参数，按参数名ASCII排序拼接后MD5签名
            Dictionary<string, string> sPara = sParaTemp.Where(p => p.Key != "sign" && p.Key != "sign_type" && !string.IsNullOrEmpty(p.Value))
                .ToDictionary(p => p.Key, p => p.Value);
            // Ordinal order sorts by character code, so "Z" comes before "a"; {b=2, a=1} joins to
            // "a=1&b=2".
            string prestr = string.Join("&", sPara.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            // The key is appended with no separator, and sign is added only after prestr is built,
            // so it never signs itself.
            sPara.Add("sign", Md5(prestr + Config.key));
            sPara.Add("sign_type", Config.sign_type);

            StringBuilder sbHtml = new StringBuilder();
            sbHtml.Append("<form id='alipaysubmit' name='alipaysubmit' action='" + Config.gateway + "' method='" + strMethod.ToLower() + "'>");
            foreach (KeyValuePair<string, string> temp in sPara)
            {
                // Values are attribute-encoded so a quote inside a value cannot end the value
                // attribute early.
                sbHtml.Append("<input type='hidden' name='" + temp.Key + "' value='" + HttpUtility.HtmlAttributeEncode(temp.Value) + "'/>");
            }
            sbHtml.Append("<input type='submit' value='" + strButtonValue + "'/></form>");
            return sbHtml.ToString();
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // "x2" gives two lowercase hex digits per byte, so MD5's 16 bytes become 32
                // characters.
                return string.Concat(md5.ComputeHash(Encoding.GetEncoding(Config.input_charset).GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
