/*
 * Carries one special-day category record across a binary stream, or just an end marker when the
 * last flag is set. Serialize writes the last flag and then, only when it is false, the category
 * name, id, modified time and deleted flag. Deserialize reads the same fields in the same order,
 * and Size tallies the same byte counts without writing. All three must change together, or reader
 * and writer fall out of step. The notification subclass keeps this wire layout unchanged.
 */
using System;
using System.IO;
using System.Text;
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
    internal class SpecialDayCategoryInfoReplyMessage : IMessage, ISelfSerializable
    {
        private String _categoryName;
        private int _id;
        private Timestamp _modifiedTime;
        private bool _deleted;
        private bool _last;

        public SpecialDayCategoryInfoReplyMessage(String categoryName, int id, Timestamp modifiedTime, bool deleted, bool last)
        {
            _categoryName = categoryName;
            _id = id;
            _modifiedTime = modifiedTime;
            _deleted = deleted;
            _last = last;
        }

        /// <summary>
        /// Only the flag is set here; when last is true the other fields are never written, so
        /// their default values do not matter.
        /// </summary>
        public SpecialDayCategoryInfoReplyMessage(bool last)
        {
            _last = last;
        }

        public SpecialDayCategoryInfoReplyMessage()
        {
        }

        public String CategoryName { get { return _categoryName; } }

        public int Id { get { return _id; } }

        public Timestamp ModifiedTime { get { return _modifiedTime; } }

        public bool Deleted { get { return _deleted; } }

        public bool Last { get { return _last; } }

        public override String ToString()
        {
            String s = String.Format("#_, Type={0:x}", GetType());
            return s;
        }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int size = 0;

            // The flag goes first because Deserialize reads it to decide whether any body fields
            // follow.
            bw.Write(_last);
            size += 1;

            if (!_last)
            {
                bw.Write(_categoryName);
                // The name has no fixed width, so its share of the size comes from the helper's
                // UTF-8 byte count rather than a constant.
                size += SerializationHelper.GetByteCount(_categoryName, Encoding.UTF8);

                bw.Write(_id);
                size += 4;

                // Timestamp is cast to a 64-bit integer, which Deserialize reads back with
                // ReadInt64 and casts again.
                bw.Write((Int64)_modifiedTime);
                size += 8;

                bw.Write(_deleted);
                size += 1;
            }

            return size;
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = 0;

            // When this flag is true the read stops after one byte, and the other fields keep
            // whatever they already held.
            _last = br.ReadBoolean();
            size += 1;

            if (!_last)
            {
                _categoryName = br.ReadString();
                size += SerializationHelper.GetByteCount(_categoryName, Encoding.UTF8);

                _id = br.ReadInt32();
                size += 4;

                _modifiedTime = (Timestamp)br.ReadInt64();
                size += 8;

                _deleted = br.ReadBoolean();
                size += 1;
            }

            return size;
        }

        /// <summary>
        /// Computes the same count as Serialize without writing: 1 when last is true, otherwise 1 +
        /// name bytes + 4 + 8 + 1, so a name counting 5 bytes gives 19.
        /// </summary>
        public int Size(MessageVersion version)
        {
            int size = 0;

            size += 1;

            if (!_last)
            {
                size += SerializationHelper.GetByteCount(_categoryName, Encoding.UTF8);
                size += 4;
                size += 8;
                size += 1; ;
            }

            return size;
        }
    }

    internal class SpecialDayCategoryInfoNotificationMessage : SpecialDayCategoryInfoReplyMessage
    {
        public SpecialDayCategoryInfoNotificationMessage(String categoryName, int id, Timestamp modifiedTime, bool deleted, bool last)
            : base(categoryName, id, modifiedTime, deleted, last)
        {
        }
    }
}
