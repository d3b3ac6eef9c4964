/*
 * Shared base for tag browse session requests. It contributes no bytes of its own: Serialize,
 * Deserialize and Size call AsyncPsiRequestMessage and return its count unchanged.
 */
using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
	[Serializable]
	public abstract class BaseTagBrowseSessionRequestMessage : AsyncPsiRequestMessage
	{
		/// <summary>
		/// The task identifier is stored by the base request, not here.
		/// </summary>
		public BaseTagBrowseSessionRequestMessage(long taskId) : base(taskId)
		{
		}

		public BaseTagBrowseSessionRequestMessage()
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
