/*
 * Peer message carrying a write: a tag name, an element name, a value, Int32 indices and a list of
 * attributes. After the receiver and sender ids it writes the name, the value, an index count and
 * the indices, an attribute count and each attribute, and finally the element name. Deserialize
 * reads in exactly that order and Size recomputes the same sum, so any new field must go in the
 * same place in all three methods.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Torleren.Platform.Transport;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class StandbyWritePeerMessage : BaseDataSourcePeerMessage
    {
        public StandbyWritePeerMessage(Int32 receiver, Int32 sender, String name, String elementName, IPSIValue value, Int32[] indices, IList<PSIAttribute> attributes)
            : base(receiver, sender)
        {
            Name = name;
            ElementName = elementName;
            Value = value;
            Indices = indices;
            Attributes = attributes;
        }

        public StandbyWritePeerMessage()
        {
        }

        public String Name { get; private set; }
        public String ElementName { get; private set; }
        public IPSIValue Value { get; private set; }
        public Int32[] Indices { get; private set; }
        public IList<PSIAttribute> Attributes { get; private set; }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Serialize(bw, version);

            bw.Write(Name);
            size += SerializationHelper.GetByteCount(Name, System.Text.Encoding.UTF8);

            // The value is written by the static helper on IPSIValue, which returns the number of
            // bytes it wrote.
            size += IPSIValue.SerializePSIValue(bw, Value);

            bw.Write(Indices.Length);
            size += sizeof(Int32);

            for (int i = 0; i < Indices.Length; i++)
            {
                bw.Write(Indices[i]);
            }
            // Indices are counted at four bytes each after the loop; for indices {2, 0, 5}, the
            // count and the values together add 4 + 12 = 16 bytes.
            size += sizeof(Int32) * Indices.Length;

            bw.Write(Attributes.Count);
            size += sizeof(Int32);

            for (int i = 0; i < Attributes.Count; i++)
            {
                size += (Attributes[i]).Serialize(bw, version);
            }

            // The element name comes last, after the attributes, so a reader reaches it only after
            // consuming the whole attribute list.
            bw.Write(ElementName);
            size += SerializationHelper.GetByteCount(ElementName, System.Text.Encoding.UTF8);

            return size;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Deserialize(br, version);

            Name = br.ReadString();
            size += SerializationHelper.GetByteCount(Name, System.Text.Encoding.UTF8);

            IPSIValue val;
            size += IPSIValue.DeserializePSIValue(br, out val);
            Value = val;

            Int32 index_count = br.ReadInt32();
            size += sizeof(Int32);

            // A negative count raises InvalidDataException before anything is read; zero yields an
            // empty array.
            if (index_count < 0)
            {
                throw new InvalidDataException("Invalid index count in message.");
            }

            var indices = new List<Int32>();
            for (int i = 0 ; i < index_count; i++ )
            {
                indices.Add(br.ReadInt32());
            }
            Indices = indices.ToArray();
            size += sizeof(Int32) * index_count;

            // The variable is reused for the attribute count; a negative value here just skips the
            // loop and leaves an empty list.
            index_count = br.ReadInt32();
            size += sizeof(Int32);

            Attributes = new List<PSIAttribute>();
            for (int i = 0; i < index_count; i++)
            {
                var item = new PSIAttribute();
                size += item.Deserialize(br, version);

                Attributes.Add(item);
            }

            ElementName = br.ReadString();
            size += SerializationHelper.GetByteCount(ElementName, System.Text.Encoding.UTF8);

            return size;
        }

        public override int Size(MessageVersion version)
        {
            Int32 size = 0;

            size += base.Size(version);
            size += SerializationHelper.GetByteCount(Name, System.Text.Encoding.UTF8);

            // The value's length is found by writing it into a scratch in-memory stream and taking
            // the byte count the helper reports, so the figure matches what Serialize writes for
            // the same value.
            BinaryWriter sizeOf = new BinaryWriter(new MemoryStream());
            size += IPSIValue.SerializePSIValue(sizeOf, Value);

            size += sizeof(Int32);
            size += sizeof(Int32) * Indices.Length;

            size += sizeof(Int32);
            for (int i = 0; i < Attributes.Count; i++)
            {
                size += (Attributes[i]).Size(version);
            }

            size += SerializationHelper.GetByteCount(ElementName, System.Text.Encoding.UTF8);

            return size;
        }
    }
}
