using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// The base of the replies and notifications of one subscription: the subscription hash,
    /// then the value that the subclass writes.
    /// </summary>
    [Serializable]
    public abstract class BaseSubscriptionReplyMessage : BasePsiReplyMessage
    {
        private Int64 _subscriptionHash;

        public BaseSubscriptionReplyMessage(Int64 subscriptionHash)
        {
            _subscriptionHash = subscriptionHash;
        }

        public BaseSubscriptionReplyMessage()
        {
        }

        public Int64 SubscriptionHash
        {
            get { return _subscriptionHash; }
        }

        /// <summary>
        /// The value of the subscribed tag element.
        /// </summary>
        public abstract TagValue TagValue { get; }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write(_subscriptionHash);
            return sizeof(Int64);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            _subscriptionHash = br.ReadInt64();
            return sizeof(Int64);
        }

        public override int Size(MessageVersion version)
        {
            return sizeof(Int64);
        }
    }
}
