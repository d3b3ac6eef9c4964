using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Tag exists request message.
    /// </summary>
    [Serializable]
    public sealed class TagExistsRequestMessage : BasePsiRequestMessage
    {
        //============================================================================
        // Private variables.

        private TagReference _reference;

        //============================================================================
        // Constructors.

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="reference">Tag Reference.</param>
        public TagExistsRequestMessage(TagReference reference)
        {
            _reference = reference;
        }

        /// <summary>
        /// Required for reflection.
        /// </summary>
        public TagExistsRequestMessage()
        {
        }

        //============================================================================
        // Properties.

        /// <summary>
        /// Gets the tag reference.
        /// </summary>
        public TagReference Reference
        {
            get
            {
                return _reference;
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
            // Only the tag reference is written; no base request fields and no version-dependent
            // data are added here.
            return MessageSerializationHelper.SerializeTagReference(bw, _reference);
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
            // The tag reference is the whole body, read back with the helper that matches
            // SerializeTagReference.
            return MessageSerializationHelper.DeserializeTagReference(br, out _reference);
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override int Size(MessageVersion version)
        {
            // Sized by the same helper family so it agrees with the bytes Serialize writes.
            return MessageSerializationHelper.SerializedTagReferenceLength(_reference);
        }
    }
}
