/*
 * Sends a string body as a JSON HTTP POST and returns the reply body as text. Each payment gateway
 * call in TFWxPayService goes through it. Network errors and error status codes surface as
 * exceptions from GetResponse.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PelmeNia
{
    public class TFHttpUtil
    {
        
        /// <param name="strUrl">请求的URL</param>
        /// <param name="strPostData">发送的数据</param>
        /// <returns>响应内容</returns>
        public static String GetPost(string strUrl, string strPostData)
        {
            //TLS1.2尝试解决DC1062错误
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Setting ServicePointManager.SecurityProtocol on the line above changes a
            // process-wide setting, so it applies to every later request in the app domain.
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(strUrl);
            webrequest.Method = "POST";
            webrequest.ContentType = "application/json";
            // Gzip and deflate replies are decompressed before they are read below.
            webrequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            using (StreamWriter sw = new StreamWriter(webrequest.GetRequestStream()))
            {
                sw.Write(strPostData);
                sw.Close();
            }
            using HttpWebResponse webreponse = (HttpWebResponse)webrequest.GetResponse();
            // The reply is decoded with the encoding named in the Content-Encoding header, and
            // with UTF-8 when that header is missing or empty.
            string encoding = webreponse.ContentEncoding;
            if (encoding == null || encoding.Length < 1)
                encoding = "UTF-8"; //默认编码

            string replyValue = new StreamReader(webreponse.GetResponseStream(), Encoding.GetEncoding(encoding)).ReadToEnd();
            return replyValue;
        }


    }
}
