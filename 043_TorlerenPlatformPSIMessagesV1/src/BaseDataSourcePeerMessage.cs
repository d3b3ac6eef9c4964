/*
 * Base for messages between data-source peers, carrying a receiver id and a sender id as two Int32
 * values in that order. The cache replication and standby write messages call these methods first
 * and append their own fields after these eight bytes.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public abstract class BaseDataSourcePeerMessage : BasePsiRequestMessage
    {
        private Int32 _receiver;
        private Int32 _sender;

        public BaseDataSourcePeerMessage(Int32 receiver, Int32 sender)
        {
            _receiver = receiver;
            _sender = sender;
        }

        public BaseDataSourcePeerMessage()
        {
        }

        public Int32 Receiver
        {
            get { return _receiver; }
        }

        public Int32 Sender
        {
            get { return _sender; }
        }

        /// <summary>
        /// Receiver is written before sender and Deserialize reads them in the same order, so
        /// swapping either side would silently swap the two ids. The version is not consulted.
        /// </summary>
        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            Int32 size = 0;

            bw.Write(_receiver);
            size += sizeof(Int32);

            bw.Write(_sender);
            size += sizeof(Int32);

            return size;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            Int32 size = 0;

            _receiver = br.ReadInt32();
            size += sizeof(Int32);

            _sender = br.ReadInt32();
            size += sizeof(Int32);

            return size;
        }

        /// <summary>
        /// Fixed at 4 + 4 = 8 bytes, matching the count Serialize returns.
        /// </summary>
        public override int Size(MessageVersion version)
        {
            Int32 size = 0;

            size += sizeof(Int32);
            size += sizeof(Int32);

            return size;
        }
    }
}
