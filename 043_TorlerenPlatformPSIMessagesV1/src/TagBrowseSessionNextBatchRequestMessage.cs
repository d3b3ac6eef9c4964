/*
 * Carries a request for the next batch of an open tag browse session. It names the session by the
 * server handle, then gives the client task identifier and a Count, all after the base request
 * fields. The layout is fixed: two Int64 values and one Int32, so Size always adds 20 bytes to the
 * base. Serialize and Deserialize keep the same field order.
 */
using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class TagBrowseSessionNextBatchRequestMessage : BaseTagBrowseSessionRequestMessage
    {
        public  long ServerHandle { get; private set; }
        public long ClientTaskID { get; private set; }
        /// <summary>
        /// Sent and read back as a 4-byte int, with no range check on either side.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// messageId goes to the base as its task id. The other three values go onto the wire.
        /// </summary>
        public TagBrowseSessionNextBatchRequestMessage(long messageId, long serverHandle, long clientTaskID, int count) 
            : base(messageId)
        {
            ServerHandle = serverHandle;
            ClientTaskID = clientTaskID;
            Count = count;
        }

        public TagBrowseSessionNextBatchRequestMessage()
        {
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int memSize = base.Serialize(bw, version);

        	// Server tag browse session handle
            bw.Write(ServerHandle);
            memSize += sizeof(long);

			// Client Task ID
			bw.Write(ClientTaskID);
			memSize += sizeof(long);

			// Request Count
			bw.Write(Count);
			memSize += sizeof(int);

            return memSize;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            // Field order must match Serialize exactly: server handle, client task id, count.
            int memSize = base.Deserialize(br, version);

        	// Server tag browse session handle
            ServerHandle = br.ReadInt64();
            memSize += sizeof(long);

			// Client Task ID
			ClientTaskID = br.ReadInt64();
			memSize += sizeof(long);

			// Request Count
			Count = br.ReadInt32();
			memSize += sizeof(int);

            return memSize;
        }

        public override int Size(MessageVersion version)
        {
            // 8 + 8 + 4 = 20 bytes beyond the base size.
            int memSize = base.Size(version);

            memSize += sizeof(long);
            memSize += sizeof(long);
            memSize += sizeof(int);

            return memSize;
        }
    }
}
