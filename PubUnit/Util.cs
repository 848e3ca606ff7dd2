/*
 * Base64 in a named encoding, plus an AES round trip whose key and IV are hashed from appSecret
 * and appId, with the ciphertext written as hex. Decrypt only recovers text when given the same
 * appId and appSecret that Encrypt used.
 */
using System;
using System.Security.Cryptography;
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

        /// <summary>
        /// AES加密：密钥取自appSecret，向量取自appId，结果为十六进制
        /// </summary>
        public static string Encrypt(string text, string appId, string appSecret)
        {
            using (Aes aes = Cipher(appId, appSecret))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                // Aes.Create defaults to CBC with PKCS7 padding. The hex is lower case without
                // separators, so bytes 0A FF give 0aff.
                return BitConverter.ToString(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length)).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// AES解密，无法解密时为空字符串
        /// </summary>
        public static string Decrypt(string cipher, string appId, string appSecret)
        {
            try
            {
                // Hex is read two characters at a time: an odd trailing character is dropped, and
                // a pair that is not hex throws, which the catch turns into an empty string.
                byte[] bytes = new byte[cipher.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = Convert.ToByte(cipher.Substring(i * 2, 2), 16);
                }
                using (Aes aes = Cipher(appId, appSecret))
                {
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch (Exception)
            {
                // Every failure, whether a wrong key, bad padding or a null input, gives the same
                // empty string. So this result cannot be told apart from decrypting an encrypted
                // empty text.
                return "";
            }
        }

        private static Aes Cipher(string appId, string appSecret)
        {
            Aes aes = Aes.Create();
            // SHA-256 gives 32 bytes, so this is AES-256. MD5 gives 16 bytes, exactly the one
            // block AES needs for its IV.
            aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(appSecret));
            aes.IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(appId));
            return aes;
        }
    }
}
