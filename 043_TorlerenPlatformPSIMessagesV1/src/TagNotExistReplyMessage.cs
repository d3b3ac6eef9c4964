using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Tag not exist reply message.
    /// </summary>
    [Serializable]
    public sealed class TagNotExistReplyMessage : BasePsiReplyMessage
    {
        //============================================================================
        // Private variables.

        private TagReference _tagReference;

        //============================================================================
        // Constructors.

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="tagReference"><see cref="TagReference" /> the request was issued for.</param>
        public TagNotExistReplyMessage(TagReference tagReference)
        {
            _tagReference = tagReference;
        }

        //============================================================================
        // Properties.

        /// <summary>
        /// Gets the tag reference.
        /// </summary>
        public TagReference TagReference
        {
            get
            {
                return _tagReference;
            }
        }

        //============================================================================
        // Public Methods.

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <exception cref="IOException">
        /// Thrown by <seealso cref="System.IO.BinaryWriter" />.
        /// </exception>
        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            // The body is only the tag reference the request named; no base reply fields are
            // written, and version is not used.
            return MessageSerializationHelper.SerializeTagReference(bw, _tagReference);
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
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
            // Deserializing a tag reference.
            return MessageSerializationHelper.DeserializeTagReference(br, out _tagReference);
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override int Size(MessageVersion version)
        {
            // Uses the helper paired with SerializeTagReference so the size matches the written
            // body.
            return MessageSerializationHelper.SerializedTagReferenceLength(_tagReference);
        }
    }
}
