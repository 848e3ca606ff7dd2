/*
 * Checks a bank's SHA1-with-RSA signature, given as hex, against text encoded in a named charset,
 * using a Base64 X.509 public key loaded through FromPublicKeyJavaString.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalleVio;
using Org.BouncyCastle.Utilities.Encoders;

namespace CDBankApi
{
    public class RSAFromPkcs8
    {
        /// <summary>
        /// 验签：公钥为X509的Base64（Java格式），签名为十六进制的SHA1WithRSA；没有签名或签名不是十六进制则验签不通过
        /// </summary>
        public static bool VerifyDataRSAHex1(string sign, string data, string pubKey, string charset)
        {
            if (string.IsNullOrEmpty(sign) || sign.Length % 2 != 0 || !sign.All(Uri.IsHexDigit))
                return false;
            using (RSA rsa = RSA.Create())
            {
                rsa.FromPublicKeyJavaString(pubKey);
                // charset must be an encoding name known to Encoding.GetEncoding; an unknown name
                // throws instead of giving false.
                return rsa.VerifyData(Encoding.GetEncoding(charset).GetBytes(data), Hex.Decode(sign),
                    HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
