/*
 * Carries the request to close a tag browse session, identified by the server's handle and the
 * client task identifier, written after the base request fields. Serialize and Deserialize handle
 * the two Int64 values in the same order, and Size adds their widths to the base size. The byte
 * count each method returns must agree with Size.
 */
using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
	[Serializable]
	public sealed class TagBrowseSessionCloseRequestMessage : BaseTagBrowseSessionRequestMessage
	{
		#region Private data members

		private long _serverHandle;
		private long _clientTaskID;

		#endregion

		#region Public accessor properties

		public long ServerHandle { get { return _serverHandle; } }
		public long ClientTaskID { get { return _clientTaskID; } }

		#endregion

		#region Public constructors

		/// <summary>
		/// messageId becomes the base task id. The server handle, not a client handle, names the
		/// session to close.
		/// </summary>
		public TagBrowseSessionCloseRequestMessage(long messageId, long serverHandle, long clientTaskID)
			: base(messageId)
		{
			_serverHandle = serverHandle;
			_clientTaskID = clientTaskID;
		}

		public TagBrowseSessionCloseRequestMessage()
		{
		}

		#endregion

		#region ISerializable implementation

		public override int Serialize(BinaryWriter bw, MessageVersion version)
		{
			int memSize = base.Serialize(bw, version);

			// Server tag browse session handle
			bw.Write(_serverHandle);
			memSize += sizeof(long);

			// Client task identifier
			bw.Write(_clientTaskID);
			memSize += sizeof(long);

			return memSize;
		}

		public override int Deserialize(BinaryReader br, MessageVersion version)
		{
			// Reads the fields back in the same order Serialize wrote them: base, server handle,
			// client task id.
			int memSize = base.Deserialize(br, version);

			// Server tag browse session handle
			_serverHandle = br.ReadInt64();
			memSize += sizeof(long);

			// Client task identifier
			_clientTaskID = br.ReadInt64();
			memSize += sizeof(long);

			return memSize;
		}

		public override int Size(MessageVersion version)
		{
			// Two Int64 fields add 16 bytes to the base size.
			int memSize = base.Size(version);

			memSize += sizeof(long);
			memSize += sizeof(long);

			return memSize;
		}

		#endregion

	}
}
