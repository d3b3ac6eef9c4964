using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Tag read reply message.
    /// </summary>
    [Serializable]
    public sealed class TagReadReplyMessage : AsyncPsiReplyMessage
    {
        //============================================================================
        // Private variables.

        private TagValue _tagValue;

        //============================================================================
        // Constructors.

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="taskId">Task ID.</param>
        /// <param name="tagValue">Tag value read.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown when the <code>taskId</code> is less than zero.
        /// </exception>
        public TagReadReplyMessage(long taskId, TagValue tagValue) : base(taskId)
        {
            _tagValue = tagValue;
        }

        /// <summary>
        /// Required for reflection.
        /// </summary>
        public TagReadReplyMessage()
        {
        }

        //============================================================================
        // Properties.

        /// <summary>
        /// Gets the <see cref="TagValue" /> read.
        /// </summary>
        public TagValue TagValue
        {
            get
            {
                return _tagValue;
            }
        }

        //============================================================================
        // Public Methods.

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            // Base part (holding the task id) comes first, then the tag value; Deserialize reads
            // in this same order.
            int length = base.Serialize(bw, version);
            length += _tagValue.Serialize(bw, version);
            return length;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            var length = base.Deserialize(br, version);
            // The field is reset before the in-place Deserialize so no leftovers from a reused
            // instance remain.
            _tagValue = default(TagValue);
            length += _tagValue.Deserialize(br, version);
            return length;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override int Size(MessageVersion version)
        {
            // Must equal the byte count Serialize returns.
            return base.Size(version) + _tagValue.Size(version);
        }
    }
}
