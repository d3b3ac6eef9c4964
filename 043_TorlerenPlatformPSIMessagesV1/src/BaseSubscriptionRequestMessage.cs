/*
 * Shared base for subscription requests carrying a subscription hash and a tag hash, written as
 * two Int64 values in that order. This gives a fixed 16-byte body whatever the message version.
 * The activate, deactivate and unsubscribe messages differ from each other only by type.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public abstract class BaseSubscriptionRequestMessage : BasePsiRequestMessage
    {
        private Int64 _subscriptionHash;
        private Int64 _tagHash;

        public BaseSubscriptionRequestMessage(Int64 subscriptionHash, Int64 tagHash)
        {
            _subscriptionHash = subscriptionHash;
            _tagHash = tagHash;
        }

        public BaseSubscriptionRequestMessage()
        {
        }

        public Int64 SubscriptionHash
        {
            get { return _subscriptionHash; }
        }

        public Int64 TagHash
        {
            get { return _tagHash; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write(_subscriptionHash);
            bw.Write(_tagHash);

            // 16 is two 8-byte Int64 values; Deserialize and Size repeat the same constant, so all
            // three must change together if the layout changes.
            return 16;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            _subscriptionHash = br.ReadInt64();
            _tagHash = br.ReadInt64();

            return 16;
        }

        public override int Size(MessageVersion version)
        {
            return 16;
        }
    }
}
