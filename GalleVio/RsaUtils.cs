/*
 * Signs text with BouncyCastle and verifies it with the .NET RSA class, both using PKCS#1 v1.5
 * padding and a named digest; signatures travel as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace GalleVio
{
    /// <summary>
    /// RSA签名验签：私钥为PKCS8、公钥为X509的Base64（Java格式），签名为Base64
    /// </summary>
    public class RsaUtils
    {
        /// <summary>
        /// 签名，signType 为摘要算法（SHA256）
        /// </summary>
        public static string sign(string privKey, string data, string signType)
        {
            // signType is joined into a BouncyCastle algorithm name, so SHA256 gives
            // SHA256withRSA; a name BouncyCastle does not know makes GetSigner throw.
            ISigner signer = SignerUtilities.GetSigner(signType + "withRSA");
            signer.Init(true, PrivateKeyFactory.CreateKey(Convert.FromBase64String(privKey)));
            // Signing always encodes the data as UTF-8 while verfySign uses the given charset, so
            // the two agree only when that charset encodes the data as UTF-8 does.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        /// <summary>
        /// 验签
        /// </summary>
        public static bool verfySign(string pubKey, string sign, string data, string signType, string charset)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.FromPublicKeyJavaString(pubKey);
                // signType is used as the .NET hash name as written, so it must be a name .NET
                // recognises, such as SHA256.
                return rsa.VerifyData(Encoding.GetEncoding(charset).GetBytes(data), Convert.FromBase64String(sign),
                    new HashAlgorithmName(signType), RSASignaturePadding.Pkcs1);
            }
        }
    }
}
