/*
 * Answers a subscribe request with the subscription hash, the current tag value and the
 * subscription's state. The base writes the hash first. This class then writes the value and the
 * state as one 16-bit number, and Deserialize reads back in that order.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// A server's answer to a subscribe request: the current value and the state of the
    /// subscription.
    /// </summary>
    [Serializable]
    public sealed class SubscribeReplyMessage : BaseSubscriptionReplyMessage
    {
        private TagValue _tagValue;
        private SubscriptionQuality _subscriptionQuality;

        public SubscribeReplyMessage(Int64 subscriptionHash, TagValue tagValue, SubscriptionQuality subscriptionQuality)
            : base(subscriptionHash)
        {
            _tagValue = tagValue;
            _subscriptionQuality = subscriptionQuality;
        }

        public SubscribeReplyMessage()
        {
        }

        public override TagValue TagValue { get { return _tagValue; } }

        public SubscriptionQuality SubscriptionQuality
        {
            get { return _subscriptionQuality; }
            // The only field that can change after construction.
            set { _subscriptionQuality = value; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int size = base.Serialize(bw, version) + _tagValue.Serialize(bw, version);
            // Combined puts the general state in the high byte and the substatus in the low byte.
            // For example, a general state of 2 with substatus 5 travels as 0x0205, and the ushort
            // constructor splits it back.
            bw.Write(_subscriptionQuality.Combined);
            return size + sizeof(UInt16);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = base.Deserialize(br, version);
            _tagValue = default(TagValue);
            size += _tagValue.Deserialize(br, version);
            // Reads the two bytes that Combined wrote and rebuilds both parts from them.
            _subscriptionQuality = new SubscriptionQuality(br.ReadUInt16());
            return size + sizeof(UInt16);
        }

        public override int Size(MessageVersion version)
        {
            return base.Size(version) + _tagValue.Size(version) + sizeof(UInt16);
        }
    }
}
