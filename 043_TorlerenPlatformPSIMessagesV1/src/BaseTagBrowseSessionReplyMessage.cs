/*
 * Shared base for tag browse session replies. It adds no fields to the wire, so its Serialize,
 * Deserialize and Size overrides pass straight through to AsyncPsiReplyMessage and return the base
 * byte count unchanged.
 */
using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
	[Serializable]
	public abstract class BaseTagBrowseSessionReplyMessage : AsyncPsiReplyMessage
	{
		/// <summary>
		/// The task identifier goes to the base reply unchanged.
		/// </summary>
		public BaseTagBrowseSessionReplyMessage(long taskId) : base(taskId)
		{
		}

		public BaseTagBrowseSessionReplyMessage()
		{
		}

		public override int Serialize(BinaryWriter bw, MessageVersion version)
		{
			int memSize = base.Serialize(bw, version);

			return memSize;
		}

		public override int Deserialize(BinaryReader br, MessageVersion version)
		{
			int memSize = base.Deserialize(br, version);

			return memSize;
		}

		public override int Size(MessageVersion version)
		{
			return base.Size(version);
		}
	}
}
