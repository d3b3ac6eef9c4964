using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Tag write reply message.
    /// </summary>
    [Serializable]
    public sealed class TagWriteReplyMessage : AsyncPsiReplyMessage
    {
        //============================================================================
        // Private variables.

        private TagWriteStatus _tagWriteStatus;

        //============================================================================
        // Constructors.

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="taskId">Task ID.</param>
        /// <param name="tagWriteStatus">Tag write status.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown when the <code>taskId</code> is less than zero.
        /// </exception>
        public TagWriteReplyMessage(long taskId, TagWriteStatus tagWriteStatus) : base(taskId)
        {
            _tagWriteStatus = tagWriteStatus;
        }

        /// <summary>
        /// Required for reflection.
        /// </summary>
        public TagWriteReplyMessage()
        {
        }

        //============================================================================
        // Properties.

        /// <summary>
        /// Gets the <see cref="TagWriteStatus" />.
        /// </summary>
        public TagWriteStatus TagWriteStatus
        {
            get
            {
                return _tagWriteStatus;
            }
        }

        //============================================================================
        // Public Methods.

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            // Base part (holding the task id) is written first, then the write status; Deserialize
            // follows the same order.
            int length = base.Serialize(bw, version);
            length += _tagWriteStatus.Serialize(bw, version);
            return length;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            var length = base.Deserialize(br, version);
            // Reset before the in-place Deserialize so a reused instance carries nothing from an
            // earlier read.
            _tagWriteStatus = default(TagWriteStatus);
            length += _tagWriteStatus.Deserialize(br, version);
            return length;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override int Size(MessageVersion version)
        {
            // Must equal the byte count Serialize returns.
            return base.Size(version) + _tagWriteStatus.Size(version);
        }
    }
}
