using System;
using System.IO;

using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
	/// <summary>
	/// A request with an empty body: only the message type carries meaning, and nothing is written
	/// or read.
	/// </summary>
	internal class ModifiedResourceOperatingModeRequestMessage : IMessage, ISelfSerializable
	{
		public ModifiedResourceOperatingModeRequestMessage()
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

		/// <summary>
		/// Serializes the values in to a message ready to be send to a stream
		/// </summary>
		/// <param name="bw">Writer representing the data stream to write this message to</param>
		/// <returns>The number of bytes written to bw</returns>
		public int Serialize(System.IO.BinaryWriter bw, MessageVersion version)
		{
			// Zero bytes written; Size also returns 0, and the two must stay equal.
			int bytesWritten = 0;

			return bytesWritten;
		}

		/// <summary>
		/// Unserialize a message from a datastream
		/// </summary>
		/// <param name="br">Reader respresenting a data stream to read from </param>
		/// <returns>The number of bytes read from br</returns>
		public int Deserialize(System.IO.BinaryReader br, MessageVersion version)
		{
			// Nothing is read, so the stream position does not move.
			int bytesRead = 0;
 
			return bytesRead;
		}

		/// <summary>
		/// Returns the number of bytes that this message will occupy when serialized
		/// </summary>
		/// <returns>The size of the Message once serialized </returns>
		public int Size(MessageVersion version)
		{
			int size = 0;
			return size;
		}
	}
}
