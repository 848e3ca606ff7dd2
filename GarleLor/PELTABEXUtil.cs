/*
 * Holds HTTP helpers and the parameter-string builders used by the payment service. Md5Encryption
 * and GetWxParamFilter both sort the dictionary by key and skip blank values, so the signed text
 * and the sent query list the same fields in the same order. Md5Encryption appends the configured
 * key, hashes with MD5 and logs the unsigned text with the key masked. HttpPost sends a JSON body;
 * HttpGet, used by the order query, sends nothing and returns the raw response text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace GarleLor
{
    public class PELTABEXUtil
    {
        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="strData"></param>
        /// <returns></returns>
        public static string HttpPost(string url, string strData)
        {
            try
            {
                string respString = string.Empty;
                // The cast assumes an http or https URL; another scheme makes WebRequest.Create
                // return a non-HTTP request and the cast throw.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "POST";
                // 8000 ms bounds the wait for a response; HttpGet sets no timeout and keeps the
                // framework default.
                webRequest.Timeout = 8000; //设置连接超时时间
                webRequest.ContentType = "application/json";
                //以请求方式发送
                byte[] bytes = Encoding.UTF8.GetBytes(strData);
                // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII
                // text in strData is measured correctly.
                webRequest.ContentLength = bytes.Length;
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }
                // A non-success HTTP status makes GetResponse throw WebException, which the catch
                // below passes on unchanged to the caller.
                Stream resStream = (webRequest.GetResponse() as HttpWebResponse).GetResponseStream();
                using (StreamReader sr = new StreamReader(resStream, Encoding.UTF8))
                {
                    respString = sr.ReadToEnd();
                }
                resStream.Close();

                return respString;
            }
            catch (WebException)
            {
                throw;
            }
        }

        /// <summary>
        /// 发送get请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string HttpGet(string url)
        {
            string respString = string.Empty;
            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
            // This request carries no body, so the declared content type only sets a request
            // header.
            webRequest.Method = "get";
            webRequest.ContentType = "text/html;charset=UTF-8";
            using Stream resStream = (webRequest.GetResponse() as HttpWebResponse).GetResponseStream();
            using StreamReader sr = new StreamReader(resStream, Encoding.UTF8);
            respString = sr.ReadToEnd();
            resStream.Close();
            sr.Close();
            return respString;
        }


        /// <summary>
        /// Md5签名方式
        /// </summary>
        /// <param name="dic">排序好的数据集</param>
        /// <param name="bIsSign">是否有Sign,true=带，false=不带</param>
        /// <returns></returns>
        public static string Md5Encryption(Dictionary<string, string> dic,bool bIsSign)
        {
            StringBuilder sb = new StringBuilder();
            // OrderBy uses the default culture-aware string comparison; the result is rebuilt into
            // a new dictionary, so the caller's dictionary keeps its own order.
            dic = dic.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            foreach (var item in dic)
            {
                // Fields with null, empty or blank values are left out of the signed text
                // altogether.
                if (!string.IsNullOrWhiteSpace(item.Value))
                {
                    sb.Append(item.Key + "=" + item.Value + "&");
                }
            }
            string strSb = string.Empty;
            string strLog = string.Empty;
            // With the key: {"b":"2","a":"1"} gives a=1&b=2&key=K, where K is xzrcu_appkey.
            // Without it the trailing & is cut off, giving a=1&b=2.
            if (bIsSign)
            {
                strLog = sb.ToString() + "key=***";
                sb.Append("key=" + PELTABEXCore.GetValue("xzrcu_appkey"));
                strSb = sb.ToString();
            }
            else 
            {
                // When every value is blank the builder is empty, and Substring(0, -1) throws
                // ArgumentOutOfRangeException.
                strSb = sb.ToString().Substring(0, sb.ToString().Length - 1);
                strLog = strSb;
            }

            // strLog holds the same text with the key replaced by ***, so the secret never reaches
            // the log file.
            PELTABEXCore.LogResult("请求数据签名前:" + strLog, "示例银行支付类");
            byte[] result = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(strSb));
            StringBuilder builder = new StringBuilder();
            foreach (byte num in result)
            {
                builder.Append(num.ToString("x2"));
            }
            // The 16-byte digest becomes 32 hex digits, made upper case, for example 9E10… rather
            // than 9e10….
            return builder.ToString().ToUpper();
        }
        /// <summary>
        /// 获取自定义参数格式：key=value&key=value（value经URL编码）
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static string GetWxParamFilter(Dictionary<string, string> dic)
        {
            StringBuilder sb = new StringBuilder();
            dic = dic.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            foreach (var item in dic)
            {
                if (!string.IsNullOrWhiteSpace(item.Value))
                {
                    // Only values are URL-escaped; keys are written as they are. A blank value,
                    // such as an empty Goods, drops the key from the URL entirely.
                    sb.Append(item.Key + "=" + Uri.EscapeDataString(item.Value) + "&");
                }
            }
            // Removes the final &; an empty dictionary, or one whose values are all blank, makes
            // Substring throw.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }
    }
}
