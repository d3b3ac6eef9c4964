using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xceed.Compression.Formats;
using Trace=System.Diagnostics.Trace;

namespace Torleren.Common.Compression
{
	/// <summary>
	/// Helper to compress and decompress strings.
	/// </summary>
	public class CompressStringHelper
	{
		/// <summary>
		/// The licence key must be set before any Xceed stream is created. A static constructor
		/// guarantees that it runs before the first Compress or Decompress.
		/// </summary>
		static CompressStringHelper()
		{
			Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";
		}

		#region Constants

		/// <summary>
		/// This prefix marks compressed text. Strings without it pass through Decompress unchanged.
		/// </summary>
		private const string compressedToken = "!Compressed:";

		#endregion

		#region Methods

		/// <summary>
		/// Compresses a string with an XceedCompressedStream.
		/// </summary>
		/// <param name="uncompressedString">A string to compress.</param>
		/// <returns>A string compressed with an XceedCompressedStream.</returns>
		public static string Compress(string uncompressedString)
		{
			// Memory is the default, so any call with a string over 2000 characters is compressed.
			return Compress(uncompressedString, OptimizationScheme.Memory);
		}

		/// <summary>
		/// Compresses a string with an XceedCompressedStream, using a specified optimization scheme.
		/// </summary>
		/// <param name="uncompressedString">A string to compress.</param>
		/// <param name="optimizationScheme">
		/// Whether to decompress as quickly as possible, or to attempt to conserve memory.
		/// <see cref="OptimizationScheme.Memory"/> is used when the string is longer than an arbitrary
		/// but reasonable length (e.g. 5KB, or 2000 characters) because the time overhead at that point is
		/// trivial, but the savings in memory taken by the client (typically around 30-50%) is large.
		/// </param>
		/// <returns>A string compressed with an XceedCompressedStream.</returns>
		public static string Compress(string uncompressedString, OptimizationScheme optimizationScheme)
		{
			// if the optimization scheme is for memory and the string is longer than a reasonable length, use the
			// compressed version of memory, otherwise just leave it as is.
			if (optimizationScheme == OptimizationScheme.Memory && uncompressedString != null && uncompressedString.Length > 2000)
			{
				BinaryFormatter serializer = new BinaryFormatter();
				using (MemoryStream stream = new MemoryStream())
				{
					// The compressed stream must be disposed before ToArray so that its final
					// block is flushed into the underlying stream.
					using (XceedCompressedStream compressedStream = new XceedCompressedStream(stream))
					{
						serializer.Serialize(compressedStream, uncompressedString);
					}
				
					// The result is the prefix followed by Base64 of a BinaryFormatter string
					// payload. Decompress expects exactly this layout.
					return compressedToken + Convert.ToBase64String(stream.ToArray());
				}
			}
			else
			{
				// Null, short strings and non-Memory schemes are returned unchanged.
				return uncompressedString;
			}
		}

		/// <summary>
		/// Uncompresses a string with an XceedCompressedStream. Assumes that the original string was compressed
		/// with the <see cref="Compress"/> method (or re-assembled in that format).
		/// </summary>
		/// <param name="compressedString">A string to uncompress.</param>
		/// <returns>The uncompressed string.</returns>
		public static string Decompress(string compressedString)
		{
			if (compressedString != null && IsCompressedString(compressedString))
			{
				string data = compressedString.Substring(compressedToken.Length);

				// Throws FormatException when the text after the prefix is not valid Base64.
				byte[] compressed = Convert.FromBase64String(data);
				BinaryFormatter serializer = new BinaryFormatter();
				// The binder rejects every type that needs binding. A serialized string is a
				// primitive record and never reaches the binder, so only strings come back.
				serializer.Binder = new StringOnlyBinder();

				// Unpack the compressed string byte array into a memory stream
				using (MemoryStream stream = new MemoryStream(compressed))
				{
					// Decompress the memory stream
					using (XceedCompressedStream compressionStream = new XceedCompressedStream(stream))
					{
						// Perform the deserialization
						return serializer.Deserialize(compressionStream) as string;
					}
				}
			}
			else
			{
				return compressedString;
			}
		}

		/// <summary>
		/// Uses a simple heuristic to determine if a string is a compressed string created by <see cref="Compress"/>.
		/// </summary>
		/// <param name="check">A string to check.</param>
		/// <returns><b>True</b> if the string appears to have been compressed by <see cref="Compress"/>, <b>false</b> if not.</returns>
		public static bool IsCompressedString(string check)
		{
			// The check is ordinal on a culture-sensitive StartsWith, so text that merely begins
			// with the token is treated as compressed.
			return (check != null && check.StartsWith(compressedToken));
		}

		#endregion

		#region StringOnlyBinder

		/// <summary>
		/// Refuses every type other than a plain string, which needs no type binding.
		/// </summary>
		private sealed class StringOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				throw new SerializationException("Only strings may be decompressed.");
			}
		}

		#endregion
	}
}
