/*
 * Asks a server to subscribe to one named element of a tag, with a list of attributes and an
 * active flag. The base part is written first, then the element name, then the attribute list
 * behind its presence byte, then the flag as one byte. Deserialize reads in the same order and
 * Size sums the same pieces, so all three must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Asks a server to subscribe to one element of a tag with the given attributes; the server
    /// sends the current value at once when the subscription is active.
    /// </summary>
    [Serializable]
    public sealed class SubscribeRequestMessage : BaseSubscriptionRequestMessage
    {
        private String _elementName;
        /// <summary>
        /// May be null: it then travels as a single presence byte and reads back as null. An empty
        /// list reads back empty.
        /// </summary>
        private IList<PSIAttribute> _attributes;
        private Boolean _active;

        public SubscribeRequestMessage(Int64 subscriptionHash, Int64 tagHash, String elementName, IList<PSIAttribute> attributes, Boolean active)
            : base(subscriptionHash, tagHash)
        {
            _elementName = elementName;
            _attributes = attributes;
            _active = active;
        }

        public SubscribeRequestMessage()
        {
        }

        public String ElementName { get { return _elementName; } }
        public IList<PSIAttribute> Attributes { get { return _attributes; } }
        public Boolean Active { get { return _active; } }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int size = base.Serialize(bw, version);
            // A null element name makes BinaryWriter.Write throw.
            bw.Write(_elementName);
            size += SerializationHelper.GetByteCount(_elementName, Encoding.UTF8);
            size += MessageSerializationHelper.SerializeAttributeList(bw, _attributes, version);
            bw.Write(_active);
            return size + sizeof(Boolean);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = base.Deserialize(br, version);
            _elementName = br.ReadString();
            size += SerializationHelper.GetByteCount(_elementName, Encoding.UTF8);
            size += MessageSerializationHelper.DeserializeAttributeList(br, out _attributes, version);
            _active = br.ReadBoolean();
            return size + sizeof(Boolean);
        }

        public override int Size(MessageVersion version)
        {
            // Uses SerializedAttributeListLength, which sums attribute.Size. Each attribute's Size
            // must therefore match what its Serialize returns for this total to equal the one
            // Serialize reports.
            return base.Size(version) + SerializationHelper.GetByteCount(_elementName, Encoding.UTF8)
                + MessageSerializationHelper.SerializedAttributeListLength(_attributes, version) + sizeof(Boolean);
        }
    }
}
