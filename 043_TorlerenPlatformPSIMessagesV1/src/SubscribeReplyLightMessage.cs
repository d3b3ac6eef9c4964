using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Message included the subscription reply on success.
    /// </summary>
    [Serializable]
    public sealed class SubscribeReplyLightMessage : BaseSubscriptionReplyMessage
    {
        //============================================================================
        // Private variables.

        private TagValueLight _tagValueLight;
        private SubscriptionQuality _subscriptionQuality;

        //============================================================================
        // Constructors.

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="subscriptionHash">Subscription Hash.</param>
        /// <param name="tagValueLight">Tag Value associated with this message's hash.</param>
        /// <param name="subscriptionQuality">Subscription quality of the reply.</param>
        public SubscribeReplyLightMessage(long subscriptionHash, TagValueLight tagValueLight, 
            SubscriptionQuality subscriptionQuality)
            : base(subscriptionHash)
        {
            _tagValueLight = tagValueLight;
            _subscriptionQuality = subscriptionQuality;
        }

        /// <summary>
        /// Required for reflection.
        /// </summary>
        public SubscribeReplyLightMessage()
        {
        }

        //============================================================================
        // Properties.

        /// <summary>
        /// Gets the tag value as a light object. <seealso cref="TagValue" />.
        /// </summary>
        public TagValueLight TagValueLight
        {
            get
            {
                return _tagValueLight;
            }
        }

        /// <summary>
        /// Gets the <see cref="SubscriptionQuality" /> of the message.
        /// </summary>
        public SubscriptionQuality SubscriptionQuality
        {
            get
            {
                return _subscriptionQuality;
            }
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override TagValue TagValue
        {
            get
            {
                // Converted on every get, so each call builds a fresh TagValue from the light
                // value.
                return PSI.TagValue.TagValueFromLight(_tagValueLight);
            }
        }

        //============================================================================
        // Public Methods.

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when this messages is to be serialized with a transport version older than
        /// <see cref="ProductVersion.VERSION_V720_REV_0"/>, in which this message type was introduced.
        /// </exception>
        /// <exception cref="IOException">
        /// Thrown by <seealso cref="System.IO.BinaryWriter" />.
        /// </exception>
        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            // Messages older than this version cannot carry this type, so writing, reading and
            // sizing all reject them the same way, keeping Size consistent with what Serialize
            // would write.
            if (version < ProductVersion.VERSION_V720_REV_0)
            {
                var text = string.Format("This message was introduced in version: {0} and is not supported in version: {1}", ProductVersion.VERSION_V720_REV_0, version);
                throw new InvalidOperationException(text);
            }

            // The base part is written first; Deserialize reads in the same order (base, tag
            // value, quality), so reordering either side breaks the wire layout.
            int length = base.Serialize(bw, version);

            length += _tagValueLight.Serialize(bw, version);
            // Quality travels as its combined ushort, so it always adds 2 bytes; Size counts the
            // same sizeof(ushort).
            bw.Write(_subscriptionQuality.Combined);
            length += sizeof(ushort);

            return length;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when this messages is to be deserialized with a transport version older than
        /// <see cref="ProductVersion.VERSION_V720_REV_0"/>, in which this message type was introduced.
        /// </exception>
        /// <exception cref="EndOfStreamException">
        /// Thrown by <seealso cref="System.IO.BinaryReader" />.
        /// </exception>
        /// <exception cref="IOException">
        /// Thrown by <seealso cref="System.IO.BinaryReader" />.
        /// </exception>
        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            // Checked before anything is read, so an unsupported version consumes no bytes from
            // the stream.
            if (version < ProductVersion.VERSION_V720_REV_0)
            {
                var text = string.Format("This message was introduced in version: {0} and is not supported in version: {1}", ProductVersion.VERSION_V720_REV_0, version);
                throw new InvalidOperationException(text);
            }

            var length = base.Deserialize(br, version);

            // The field is reset before the in-place Deserialize call so no part of a previous
            // value can survive into the new one.
            _tagValueLight = default(TagValueLight);
            length += _tagValueLight.Deserialize(br, version);

            // Reads the same 2-byte combined value that Serialize wrote after the tag value.
            _subscriptionQuality = new SubscriptionQuality(br.ReadUInt16());
            length += sizeof(ushort);

            return length;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when this messages is to be serialized with a transport version older than
        /// <see cref="ProductVersion.VERSION_V720_REV_0"/>, in which this message type was introduced.
        /// </exception>
        public override int Size(MessageVersion version)
        {
            if (version < ProductVersion.VERSION_V720_REV_0)
            {
                var text = string.Format("This message was introduced in version: {0} and is not supported in version: {1}", ProductVersion.VERSION_V720_REV_0, version);
                throw new InvalidOperationException(text);
            }

            // Must equal what Serialize returns: base size plus tag value size plus 2 bytes of
            // quality.
            return base.Size(version) + _tagValueLight.Size(version) + sizeof(ushort);
        }
    }
}
