using System;
using System.IO;
using System.Collections.Generic;

using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
	/// <summary>
	/// A reply listing schedule ids together with their modified times; the flag marks the last
	/// message of a series.
	/// </summary>
	internal class ModifiedSchedulesReplyMessage : IdBasedKeyMessage
	{
		/// <summary>
		/// The record count is taken from the list, so it always matches the elements sent.
		/// </summary>
		public ModifiedSchedulesReplyMessage(List<ISynchronisable<int>> schedules, bool last) :
			base(schedules, schedules.Count, last)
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
		/// Modified times are sent in every message version.
		/// </summary>
		public override bool SerialiseModifiedTime(MessageVersion version)
		{
			return true;
		}
	}

	/// <summary>
	/// A request with an empty body; its type alone asks the peer for its modified schedules.
	/// </summary>
	internal class ModifiedSchedulesRequestMessage : IMessage, ISelfSerializable
	{
		public ModifiedSchedulesRequestMessage()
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
			// Zero bytes written; Size also reports 0, and the two must stay equal.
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
			int bytesRead = 0;

			return bytesRead;
		}

		/// <summary>
		/// Returns the number of bytes that this message will occupy when serialized
		/// </summary>
		/// <returns>The size of the Message once serialized </returns>
		public int Size(MessageVersion version)
		{
			return 0;
		}
	}
}
