using System;
using System.Collections.Generic;

using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
	/// <summary>
	/// Puts each record's key on the wire as a 4-byte int.
	/// </summary>
	public abstract class IdBasedKeyMessage : KeyAndModifiedTimeMessage<int>
	{
		public IdBasedKeyMessage(IEnumerable<ISynchronisable<int>> list, int count, bool last)
			: base(list, count, last)
		{
		}

		/// <summary>
		/// Returns a string description of this message
		/// </summary>
		/// <returns>The string description</returns>
		public override string ToString()
		{
			string message = String.Format("#_, Type={0:x}", GetType());
			return message;
		}

		public override int SerializeKey(System.IO.BinaryWriter bw, MessageVersion version, ISynchronisable<int> element)
		{
			int bytesWritten = 0;
			// GetKey returns an int here, so this resolves to the 4-byte Write(int) overload.
			bw.Write(element.GetKey());
			bytesWritten += sizeof(int);
			return bytesWritten;
		}

		public override int DeserializeKey(System.IO.BinaryReader br, MessageVersion version, ISynchronisable<int> element)
		{
			int bytesRead = 0;

			int intVal = br.ReadInt32();
			bytesRead += sizeof(int);

			// The element's key is set in place; the caller keeps the same element object.
			element.SetKey(intVal);

			return bytesRead;
		}

		/// <summary>
		/// Returns the number of bytes that this message will occupy when serialized
		/// </summary>
		/// <returns>The size of the Message once serialized </returns>
		public override int SizeKey(MessageVersion version, ISynchronisable<int> element)
		{
			int size = 0;
			size += sizeof(int);	// key;
			return size;
		}
	}
}
