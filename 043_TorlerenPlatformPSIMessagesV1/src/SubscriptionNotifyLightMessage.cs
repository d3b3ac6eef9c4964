using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Message to notify the client side that its subscription notify target has changed.
    /// </summary>
    [Serializable]
    public sealed class SubscriptionNotifyLightMessage : BaseSubscriptionReplyMessage
    {
        //============================================================================
        // Private variables.

        private TagValueLight _tagValueLight;

        //============================================================================
        // Constructors.

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="subscriptionHash">Subscription Hash.</param>
        /// <param name="tagValueLight">Tag Value associated with this message's hash.</param>
        public SubscriptionNotifyLightMessage(long subscriptionHash, TagValueLight tagValueLight)
            : base(subscriptionHash)
        {
            _tagValueLight = tagValueLight;
        }

        /// <summary>
        /// Required for reflection.
        /// </summary>
        public SubscriptionNotifyLightMessage()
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
        /// <inheritdoc/>
        /// </summary>
        public override TagValue TagValue
        {
            get
            {
                // Built from the light value on each get rather than stored.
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
            // The version gate matches Deserialize and Size so an older peer never gets a layout
            // it cannot read.
            if (version < ProductVersion.VERSION_V720_REV_0)
            {
                var text = string.Format("This message was introduced in version: {0} and is not supported in version: {1}", ProductVersion.VERSION_V720_REV_0, version);
                throw new InvalidOperationException(text);
            }

            // Layout is base part then light tag value, with no quality field, unlike the
            // subscribe reply.
            int length = base.Serialize(bw, version);
            length += _tagValueLight.Serialize(bw, version);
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
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="br"/> is null.
        /// </exception>
        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            // Rejected before reading so no bytes are consumed for an unsupported version.
            if (version < ProductVersion.VERSION_V720_REV_0)
            {
                var text = string.Format("This message was introduced in version: {0} and is not supported in version: {1}", ProductVersion.VERSION_V720_REV_0, version);
                throw new InvalidOperationException(text);
            }

            var length = base.Deserialize(br, version);
            // Reset before the in-place Deserialize so a reused instance keeps nothing from an
            // earlier read.
            _tagValueLight = default(TagValueLight);
            length += _tagValueLight.Deserialize(br, version);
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

            // Must match the byte count Serialize returns: base size plus light tag value size.
            return base.Size(version) + _tagValueLight.Size(version);
        }
    }
}
