/*
 * Peer message that ships a named set of string-keyed tag values between data sources. After the
 * receiver and sender ids it writes the name, an Int32 entry count, and then each key followed by
 * its TagValue. Deserialize rebuilds a fresh list in the same order. The parameterless constructor
 * leaves Name and Data null until Deserialize fills them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class CacheReplicationPeerMessage : BaseDataSourcePeerMessage
    {
        private String _name;
        private List<KeyValuePair<String, TagValue>> _data;

        public CacheReplicationPeerMessage(Int32 receiver, Int32 sender, String name,
            List<KeyValuePair<String, TagValue>> data)
            : base(receiver, sender)
        {
            _name = name;
            _data = data;
        }

        public CacheReplicationPeerMessage()
        {
        }

        public String Name
        {
            get { return _name; }
        }

        public List<KeyValuePair<String, TagValue>> Data
        {
            get { return _data; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Serialize(bw, version);

            bw.Write(_name);
            size += SerializationHelper.GetByteCount(_name, System.Text.Encoding.UTF8);

            // The count tells the reader how many key/value pairs follow; an empty list writes 0
            // and no entries.
            bw.Write(_data.Count);
            size += sizeof(Int32);

            foreach (var kvp in _data)
            {
                bw.Write(kvp.Key);
                size += SerializationHelper.GetByteCount(kvp.Key, System.Text.Encoding.UTF8);
                // Each TagValue writes itself and reports its own byte count, which is added to
                // the running total.
                size += kvp.Value.Serialize(bw, version);
            }

            return size;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Deserialize(br, version);

            _name = br.ReadString();
            size += SerializationHelper.GetByteCount(_name, System.Text.Encoding.UTF8);

            var count = br.ReadInt32();
            size += sizeof(Int32);

            // A new list is built on every read, replacing any earlier contents; for example, a
            // count of 2 reads key, value, key, value and leaves two pairs.
            _data = new List<KeyValuePair<String, TagValue>>();
            for (var i = 0; i < count; i++)
            {
                var name = br.ReadString();
                size += SerializationHelper.GetByteCount(name, System.Text.Encoding.UTF8);

                var value = new TagValue();
                size += value.Deserialize(br, version);

                _data.Add(new KeyValuePair<String, TagValue>(name, value));
            }

            return size;
        }

        /// <summary>
        /// Mirrors Serialize field by field without writing anything; for two entries the result is
        /// 8 + name bytes + 4 + both key sizes + both value sizes.
        /// </summary>
        public override int Size(MessageVersion version)
        {
            Int32 size = base.Size(version);

            size += SerializationHelper.GetByteCount(_name, System.Text.Encoding.UTF8);

            size += sizeof(Int32);
            foreach (var kvp in _data)
            {
                size += SerializationHelper.GetByteCount(kvp.Key, System.Text.Encoding.UTF8);
                size += kvp.Value.Size(version);
            }

            return size;
        }
    }
}
