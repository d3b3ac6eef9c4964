/*
 * Carries the reply to closing a tag browse session: the client handle, the client task identifier
 * and a TagBrowseError, placed after the base reply fields. Serialize, Deserialize and Size walk
 * these three fields in the same order with the same widths. A field added to one of them must go
 * into the other two at the same position, or every later byte is misread. Each method starts from
 * the base class's byte count and adds to it.
 */
using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
	[Serializable]
	public sealed class TagBrowseSessionCloseReplyMessage : BaseTagBrowseSessionReplyMessage
	{
		#region Private data members

		private long _clientHandle;
		private long _clientTaskID;
		private TagBrowseError _error;

		#endregion

		#region Public accessor properties

		public long ClientHandle { get { return _clientHandle; } }
		public long ClientTaskID { get { return _clientTaskID; } }
		public TagBrowseError Error { get { return _error; } }

		#endregion

		#region Public constructors

		/// <summary>
		/// messageId is handed to the base constructor, which takes it as the task id.
		/// </summary>
		public TagBrowseSessionCloseReplyMessage(long messageId, long clientHandle, long clientTaskID, TagBrowseError error)
			: base(messageId)
		{
			_clientHandle = clientHandle;
			_clientTaskID = clientTaskID;
			_error = error;
		}

		/// <summary>
		/// Leaves all three fields at zero until Deserialize fills them.
		/// </summary>
		public TagBrowseSessionCloseReplyMessage()
		{
		}

		#endregion

		#region ISerializable implementation

		public override int Serialize(BinaryWriter bw, MessageVersion version)
		{
			// Base fields come first, because Deserialize reads them before the handle.
			int memSize = base.Serialize(bw, version);

			// Client tag browse session handle
			bw.Write(_clientHandle);
			memSize += sizeof(long);

			// Client task identifier
			bw.Write(_clientTaskID);
			memSize += sizeof(long);

			// Tag browse error message
			bw.Write((UInt16)_error);
			memSize += sizeof(UInt16);

			return memSize;
		}

		public override int Deserialize(BinaryReader br, MessageVersion version)
		{
			int memSize = base.Deserialize(br, version);

			// Client tag browse session handle
			_clientHandle = br.ReadInt64();
			memSize += sizeof(long);

			// Client task identifier
			_clientTaskID = br.ReadInt64();
			memSize += sizeof(long);

			// Tag browse error message
			_error = (TagBrowseError)br.ReadUInt16();
			// The 16-bit value is cast to TagBrowseError without any range check, so a code with
			// no named member still arrives as an enum value.
			memSize += sizeof(UInt16);

			return memSize;
		}

		public override int Size(MessageVersion version)
		{
			// Adds 8 + 8 + 2 = 18 bytes to the base size, matching what Serialize writes.
			int memSize = base.Size(version);

			memSize += sizeof(long);
			memSize += sizeof(long);
			memSize += sizeof(UInt16);

			return memSize;
		}

		#endregion
	}
}
