/*
 * Carries a write request for one tag element as four parts: the base part, the value, the
 * indices, then the attribute list, written and read in that order. Serialize, Deserialize and
 * Size each total the bytes of the four parts, so all three must agree on the layout of the
 * indices.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Asks a server to write a value to one element of a tag, or to the array elements at the
    /// given indices (none for the whole value); answered by a TagWriteReplyMessage.
    /// </summary>
    [Serializable]
    public sealed class TagWriteRequestMessage : BaseTagElementRequestMessage
    {
        private IPSIValue _value;
        private Int32[] _indices;
        private IList<PSIAttribute> _attributes;

        public TagWriteRequestMessage(Int64 taskId, String elementName, IPSIValue value, Int32[] indices, IList<PSIAttribute> attributes)
            : base(taskId, elementName)
        {
            _value = value;
            _indices = indices;
            _attributes = attributes;
        }

        public TagWriteRequestMessage()
        {
        }

        public IPSIValue Value { get { return _value; } }
        public Int32[] Indices { get { return _indices; } }
        public IList<PSIAttribute> Attributes { get { return _attributes; } }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int size = base.Serialize(bw, version) + IPSIValue.SerializePSIValue(bw, _value);
            // The indices go as an Int32 count and then the items; a count of -1 marks no indices,
            // so a null array and an empty one stay distinct. For {3, 7} this writes 2, 3, 7.
            int count = _indices == null ? -1 : _indices.Length;
            bw.Write(count);
            for (int i = 0; i < count; i++)
            {
                bw.Write(_indices[i]);
            }
            // Math.Max keeps the -1 marker from taking bytes off: null counts 4 * (1 + 0) = 4
            // bytes, {3, 7} counts 4 * (1 + 2) = 12.
            size += sizeof(Int32) * (1 + Math.Max(count, 0));
            return size + MessageSerializationHelper.SerializeAttributeList(bw, _attributes, version);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = base.Deserialize(br, version) + IPSIValue.DeserializePSIValue(br, out _value);
            int count = br.ReadInt32();
            // A negative count gives back null, and the loop below then runs no times.
            _indices = count < 0 ? null : new Int32[count];
            for (int i = 0; i < count; i++)
            {
                _indices[i] = br.ReadInt32();
            }
            size += sizeof(Int32) * (1 + Math.Max(count, 0));
            return size + MessageSerializationHelper.DeserializeAttributeList(br, out _attributes, version);
        }

        public override int Size(MessageVersion version)
        {
            return base.Size(version) + IPSIValue.Size(_value) + sizeof(Int32) * (1 + (_indices == null ? 0 : _indices.Length))
                + MessageSerializationHelper.SerializedAttributeListLength(_attributes, version);
        }
    }
}
