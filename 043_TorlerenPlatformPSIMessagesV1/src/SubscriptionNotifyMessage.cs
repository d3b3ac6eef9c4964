/*
 * Carries one new value of a subscribed tag element: the base writes the subscription hash, then
 * the tag value follows, and reading takes both parts in the same order. Serialize, Deserialize
 * and Size each add the base's byte count to the tag value's, so Size equals what Serialize
 * writes.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// A new value of a subscribed tag element.
    /// </summary>
    [Serializable]
    public sealed class SubscriptionNotifyMessage : BaseSubscriptionReplyMessage
    {
        private TagValue _tagValue;

        public SubscriptionNotifyMessage(Int64 subscriptionHash, TagValue tagValue)
            : base(subscriptionHash)
        {
            _tagValue = tagValue;
        }

        public SubscriptionNotifyMessage()
        {
        }

        public override TagValue TagValue { get { return _tagValue; } }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            return base.Serialize(bw, version) + _tagValue.Serialize(bw, version);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = base.Deserialize(br, version);
            // Starts from the default value so nothing of an earlier read stays in the field.
            _tagValue = default(TagValue);
            return size + _tagValue.Deserialize(br, version);
        }

        public override int Size(MessageVersion version)
        {
            return base.Size(version) + _tagValue.Size(version);
        }
    }
}
