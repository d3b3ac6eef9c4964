/*
 * Tag request that follows the async request fields of its base, built from a task id, with an
 * 8-byte tag hash.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public class BaseTagRequestMessage : AsyncPsiRequestMessage
    {
        private Int64 _tagHash;

        public BaseTagRequestMessage(Int64 taskId) : base(taskId)
        {
            // The constructor sets the hash to zero; the public setter lets it be filled in before
            // the message is serialized.
            _tagHash = 0;
        }

        public BaseTagRequestMessage()
        {
        }

        public Int64 TagHash
        {
            get { return _tagHash; }
            set { _tagHash = value; }
        }


        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Serialize(bw, version);

            bw.Write(_tagHash);
            size += sizeof(Int64);

            return size;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Deserialize(br, version);

            _tagHash = br.ReadInt64();
            size += sizeof(Int64);

            return size;
        }

        public override int Size(MessageVersion version)
        {
            // Base size plus 8 for the hash, so a base body of N bytes gives N + 8.
            return base.Size(version) + sizeof(Int64);
        }
    }
}
