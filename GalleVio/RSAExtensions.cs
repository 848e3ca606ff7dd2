/*
 * Imports an RSA public key given as Base64 X.509 SubjectPublicKeyInfo by parsing it with
 * BouncyCastle and reloading its modulus and exponent through RSAKeyValue XML.
 */
using System;
using System.Security.Cryptography;

using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace GalleVio {
	
	public static class RSAExtensions {
		public static void FromPublicKeyJavaString(this RSA rsa, string publicJavaKey) {
			var publicKeyParam = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(publicJavaKey));
			// ToByteArrayUnsigned drops any leading sign byte, giving the plain big-endian values
			// that RSAKeyValue XML expects.
			var xmlPublicKey = string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
				Convert.ToBase64String(publicKeyParam.Modulus.ToByteArrayUnsigned()),
				Convert.ToBase64String(publicKeyParam.Exponent.ToByteArrayUnsigned()));
			rsa.FromXmlString(xmlPublicKey);
		}
	}
}
