/*
 * Makes and checks SM2 signatures over the UTF-8 bytes of text on the sm2p256v1 curve with
 * BouncyCastle, and also gives a hex SHA-256 digest. Signing and checking share one static domain
 * built once from the named curve, so both keys must belong to that curve.
 */
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;

namespace CalbeZo.GalleNixCore
{
    /// <summary>
    /// 国密SM2签名验签：私钥为D的十六进制，公钥为未压缩点(04||X||Y)的十六进制，签名为DER编码的十六进制
    /// </summary>
    public class SM2Util
    {
        private static readonly X9ECParameters Curve = GMNamedCurves.GetByName("sm2p256v1");
        /// <summary>
        /// The domain holds the curve, base point, order and cofactor; both the private scalar and
        /// the decoded public point are bound to it.
        /// </summary>
        private static readonly ECDomainParameters Domain = new ECDomainParameters(Curve.Curve, Curve.G, Curve.N, Curve.H);

        /// <summary>
        /// SHA256摘要（十六进制）
        /// </summary>
        public static string GetDigestSHA256(string data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Hex.ToHexString writes lower-case digits, so a caller comparing digests must not
                // expect upper case.
                return Hex.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        /// <summary>
        /// SM2签名
        /// </summary>
        public static string Sign(string data, string privKey)
        {
            SM2Signer signer = new SM2Signer();
            // A signer created without an explicit ID uses the library's default user ID, so the
            // other side must use the same default for signatures to match.
            signer.Init(true, new ECPrivateKeyParameters(new BigInteger(privKey, 16), Domain));
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            // SM2 signing draws a random nonce, so the same data and key give a different
            // signature on each call; compare results only through Verify.
            return Hex.ToHexString(signer.GenerateSignature());
        }

        /// <summary>
        /// SM2验签
        /// </summary>
        public static bool Verify(string data, string pubKey, string sign)
        {
            SM2Signer signer = new SM2Signer();
            signer.Init(false, new ECPublicKeyParameters(Curve.Curve.DecodePoint(Hex.Decode(pubKey)), Domain));
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return signer.VerifySignature(Hex.Decode(sign));
        }
    }
}
