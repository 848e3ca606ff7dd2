/*
 * Defines an exception for rejected ciphertext as a subtype of CryptionException; each constructor
 * hands its message, cause or serialization data straight to the base.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using IKVM.Attributes;
using IKVM.Runtime;

namespace io.soft.algorithm.crypto
{
	[Serializable]
	public class InvalidCipherTextException : CryptionException
	{
		private const long serialVersionUID = 5927402763633918686L;

		/// <summary>
		/// Passes an empty string, not null, as the message to the base constructor.
		/// </summary>
		[LineNumberTable(new byte[] { 159, 157, 104 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InvalidCipherTextException() : base(string.Empty)
		{
		}

		[LineNumberTable(new byte[] { 159, 167, 105 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InvalidCipherTextException(string message) : base(message)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 159, 179, 106 })]
		public InvalidCipherTextException(string message, Exception cause) : base(message, cause)
		{
		}

		/// <summary>
		/// Lets runtime deserialization rebuild the exception by handing the stored data to the
		/// base constructor.
		/// </summary>
		[HideFromJava]
		protected InvalidCipherTextException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
