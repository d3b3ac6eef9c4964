/*
 * Reads and writes the pieces that several messages share: tag references, and lists of property
 * ids, tag properties and attributes. Each write method has a read twin that must take fields in
 * the same order. Each returned count feeds the calling message's running total. Lists keep null
 * apart from empty: null writes only the presence byte and reads back as null, while an empty list
 * writes a count of zero and reads back as an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Wire forms shared by the messages. A tag reference is its cluster name and tag name; a
    /// list starts with a presence byte (0 for a null list), then the element count and the
    /// elements. Each method returns the number of bytes written or read.
    /// </summary>
    internal static class MessageSerializationHelper
    {
        public static int SerializeTagReference(BinaryWriter bw, TagReference reference)
        {
            // TagReference never holds a null cluster or tag name, so neither write throws on a
            // null string; a null reference fails here instead.
            bw.Write(reference.ClusterName);
            bw.Write(reference.TagName);
            return SerializedTagReferenceLength(reference);
        }

        public static int DeserializeTagReference(BinaryReader br, out TagReference reference)
        {
            string clusterName = br.ReadString();
            string tagName = br.ReadString();
            // ReadString never returns null, so the TagReference constructor does not throw. An
            // empty cluster name stays empty and means no cluster.
            reference = new TagReference(clusterName, tagName);
            return SerializedTagReferenceLength(reference);
        }

        /// <summary>
        /// Used by both the write and the read, so both report the same count for one reference.
        /// </summary>
        public static int SerializedTagReferenceLength(TagReference reference)
        {
            return SerializationHelper.GetByteCount(reference.ClusterName, Encoding.UTF8)
                + SerializationHelper.GetByteCount(reference.TagName, Encoding.UTF8);
        }

        public static int SerializePropertyIdList(BinaryWriter bw, IList<PropertyId> propertyIds)
        {
            // BinaryWriter writes a bool as one byte; this is the sizeof(Byte) counted in every
            // list length.
            bw.Write(propertyIds != null);
            if (propertyIds != null)
            {
                bw.Write(propertyIds.Count);
                foreach (PropertyId id in propertyIds)
                {
                    // Each id travels as two bytes, matching the sizeof(UInt16) per element in the
                    // length.
                    bw.Write((UInt16)id);
                }
            }
            return SerializedPropertyIdListLength(propertyIds);
        }

        public static int DeserializePropertyIdList(BinaryReader br, out IList<PropertyId> propertyIds)
        {
            propertyIds = null;
            if (br.ReadBoolean())
            {
                // The count comes from the stream unchecked. Zero or a negative count runs the
                // loop no times and leaves an empty list.
                int count = br.ReadInt32();
                propertyIds = new List<PropertyId>();
                for (int i = 0; i < count; i++)
                {
                    propertyIds.Add((PropertyId)br.ReadUInt16());
                }
            }
            return SerializedPropertyIdListLength(propertyIds);
        }

        public static int SerializedPropertyIdListLength(IList<PropertyId> propertyIds)
        {
            // Example: three ids give 1 + 4 + 3 × 2 = 11 bytes, an empty list gives 5, and a null
            // list gives 1.
            return sizeof(Byte) + (propertyIds == null ? 0 : sizeof(Int32) + propertyIds.Count * sizeof(UInt16));
        }

        public static int SerializeTagPropertyList(BinaryWriter bw, IList<TagProperty> properties, MessageVersion version)
        {
            // The count starts with the presence byte and adds the length only when a list
            // follows.
            int size = sizeof(Byte);
            bw.Write(properties != null);
            if (properties != null)
            {
                bw.Write(properties.Count);
                size += sizeof(Int32);
                foreach (TagProperty property in properties)
                {
                    // Each property reports the bytes it wrote, so the total is built while
                    // writing.
                    size += property.Serialize(bw, version);
                }
            }
            return size;
        }

        public static int DeserializeTagPropertyList(BinaryReader br, out IList<TagProperty> properties, MessageVersion version)
        {
            int size = sizeof(Byte);
            properties = null;
            if (br.ReadBoolean())
            {
                int count = br.ReadInt32();
                size += sizeof(Int32);
                properties = new List<TagProperty>();
                for (int i = 0; i < count; i++)
                {
                    TagProperty property = new TagProperty();
                    // Each property reports the bytes it read, so the returned total matches what
                    // the writer reported for the same list.
                    size += property.Deserialize(br, version);
                    properties.Add(property);
                }
            }
            return size;
        }

        public static int SerializeAttributeList(BinaryWriter bw, IList<PSIAttribute> attributes, MessageVersion version)
        {
            int size = sizeof(Byte);
            bw.Write(attributes != null);
            if (attributes != null)
            {
                bw.Write(attributes.Count);
                size += sizeof(Int32);
                foreach (PSIAttribute attribute in attributes)
                {
                    // Adds what each attribute's Serialize returns. SerializedAttributeListLength
                    // instead sums attribute.Size, so the two must agree per attribute.
                    size += attribute.Serialize(bw, version);
                }
            }
            return size;
        }

        public static int DeserializeAttributeList(BinaryReader br, out IList<PSIAttribute> attributes, MessageVersion version)
        {
            int size = sizeof(Byte);
            attributes = null;
            if (br.ReadBoolean())
            {
                int count = br.ReadInt32();
                size += sizeof(Int32);
                attributes = new List<PSIAttribute>();
                for (int i = 0; i < count; i++)
                {
                    PSIAttribute attribute = new PSIAttribute();
                    size += attribute.Deserialize(br, version);
                    attributes.Add(attribute);
                }
            }
            return size;
        }

        /// <summary>
        /// Computes without writing what SerializeAttributeList returns for the same list: one
        /// presence byte, four more for the count when the list is not null, then each attribute's
        /// Size.
        /// </summary>
        public static int SerializedAttributeListLength(IList<PSIAttribute> attributes, MessageVersion version)
        {
            int size = sizeof(Byte);
            if (attributes != null)
            {
                size += sizeof(Int32);
                foreach (PSIAttribute attribute in attributes)
                {
                    size += attribute.Size(version);
                }
            }
            return size;
        }
    }
}
