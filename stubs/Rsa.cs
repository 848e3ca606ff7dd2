// Shared by the stand-ins (Stubs.dll) and the stand-in hosts (Hosts.exe): SHA256withRSA over UTF-8 text, with keys
// as Base64 in the Java forms that the settings and stubs/keys hold (PKCS#8 private, X.509 public).
using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Stubs
{
    internal static class Rsa
    {
        public static string Sign(string privateKey, string data)
        {
            ISigner signer = Signer(true, PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey)), data);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        public static bool Verify(string publicKey, string data, string sign)
        {
            ISigner signer = Signer(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey)), data);
            try
            {
                return signer.VerifySignature(Convert.FromBase64String(sign ?? ""));
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static ISigner Signer(bool forSigning, ICipherParameters key, string data)
        {
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(forSigning, key);
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return signer;
        }
    }
}
