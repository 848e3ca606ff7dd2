// Stand-in for the crypto library (io.soft.algorithm) the WelraRex SDK uses: an AES key with ECB encryption on
// .NET's Aes, hex text, and the exception type its InvalidCipherTextException (io/) extends.
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace io.soft.algorithm.api
{
    public enum SymmetricAlg
    {
        AES
    }

    public enum Padding
    {
        NoPadding,
        PKCS5Padding
    }

    public class SymmetricKey
    {
        private readonly byte[] value;

        private SymmetricKey(byte[] value)
        {
            this.value = value;
        }

        /// <summary>A new random key of the given size in bits.</summary>
        public static SymmetricKey newInstance(SymmetricAlg alg, int bits)
        {
            byte[] key = new byte[bits / 8];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(key);
            return new SymmetricKey(key);
        }

        public byte[] getValue()
        {
            return (byte[])value.Clone();
        }

        public byte[] encryptECB(byte[] data, Padding padding)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = padding == Padding.NoPadding ? PaddingMode.None : PaddingMode.PKCS7;
                aes.Key = value;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}

namespace io.soft.algorithm.util
{
    public static class Hex
    {
        public static string encode(byte[] data)
        {
            var text = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                text.Append(b.ToString("x2"));
            return text.ToString();
        }
    }
}

namespace io.soft.algorithm.crypto
{
    [Serializable]
    public class CryptionException : Exception
    {
        public CryptionException(string message) : base(message)
        {
        }

        public CryptionException(string message, Exception cause) : base(message, cause)
        {
        }

        protected CryptionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
