using System;
using System.Text;

namespace PubUnit
{
    public class Util
    {
        /// <summary>
        /// Base64编码
        /// </summary>
        public static string EncodeBase64(string encoding, string text)
        {
            return Convert.ToBase64String(Encoding.GetEncoding(encoding).GetBytes(text));
        }

        /// <summary>
        /// Base64解码
        /// </summary>
        public static string DecodeBase64(string encoding, string text)
        {
            return Encoding.GetEncoding(encoding).GetString(Convert.FromBase64String(text));
        }
    }
}
