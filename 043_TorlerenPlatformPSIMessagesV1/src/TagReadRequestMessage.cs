/*
 * Carries a read request for one tag element: the base part (task id and element name) goes first,
 * then the attribute list, whose layout the helper chooses by message version. Each method adds
 * the base's byte count to the list's, so Size equals what Serialize writes.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Asks a server for the value of one element of a tag; answered by a TagReadReplyMessage.
    /// </summary>
    [Serializable]
    public sealed class TagReadRequestMessage : BaseTagElementRequestMessage
    {
        private IList<PSIAttribute> _attributes;

        public TagReadRequestMessage(Int64 taskId, String elementName, IList<PSIAttribute> attributes)
            : base(taskId, elementName)
        {
            _attributes = attributes;
        }

        /// <summary>
        /// Used before Deserialize; the attributes stay null until read.
        /// </summary>
        public TagReadRequestMessage()
        {
        }

        public IList<PSIAttribute> Attributes { get { return _attributes; } }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            return base.Serialize(bw, version) + MessageSerializationHelper.SerializeAttributeList(bw, _attributes, version);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = base.Deserialize(br, version);
            // The base part must be read first, since Serialize wrote it first.
            return size + MessageSerializationHelper.DeserializeAttributeList(br, out _attributes, version);
        }

        public override int Size(MessageVersion version)
        {
            return base.Size(version) + MessageSerializationHelper.SerializedAttributeListLength(_attributes, version);
        }
    }
}
