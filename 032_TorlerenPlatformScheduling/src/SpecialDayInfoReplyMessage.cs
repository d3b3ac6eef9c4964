/*
 * Carries one special day, meaning a named time range within a category, across a binary stream,
 * or just an end marker when the last flag is set. The last flag is always written first. Only
 * when it is false do the category id, name, id, start, end and modified times and deleted flag
 * follow. Deserialize reads these in the same order, and Size adds up the same widths, so a change
 * to one method needs the same change in the other two. Each timestamp travels as a 64-bit
 * integer, and the name's width comes from a UTF-8 byte count. The notification subclass reuses
 * this layout.
 */
using System;
using System.IO;
using System.Text;
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
    internal class SpecialDayInfoReplyMessage : IMessage, ISelfSerializable
    {
        private int _categoryId;
        private String _name;
        private int _id;
        private Timestamp _startTime;
        private Timestamp _endTime;
        private Timestamp _modifiedTime;
        private bool _deleted;
        private bool _last;

        public SpecialDayInfoReplyMessage(int categoryId, String name, int id, Timestamp startTime, Timestamp endTime, Timestamp modifiedTime, bool deleted, bool last)
        {
            _categoryId = categoryId;
            _name = name;
            _id = id;
            _startTime = startTime;
            _endTime = endTime;
            _modifiedTime = modifiedTime;
            _deleted = deleted;
            _last = last;
        }

        /// <summary>
        /// Only the flag is set; when last is true Serialize writes nothing after it, so the unset
        /// fields never reach the stream.
        /// </summary>
        public SpecialDayInfoReplyMessage(bool last)
        {
            _last = last;
        }

        public SpecialDayInfoReplyMessage()
        {
        }

        public int CategoryId { get { return _categoryId; } }

        public String Name { get { return _name; } }

        public int Id { get { return _id; } }

        public Timestamp StartTime { get { return _startTime; } }

        public Timestamp EndTime { get { return _endTime; } }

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

            bw.Write(_last);
            size += 1;

            // Body fields follow only for a message that is not the last, in the order category
            // id, name, id, start, end, modified, deleted; Deserialize and Size depend on exactly
            // this order.
            if (!_last)
            {
                bw.Write(_categoryId);
                size += 4;

                bw.Write(_name);
                size += SerializationHelper.GetByteCount(_name, Encoding.UTF8);

                bw.Write(_id);
                size += 4;

                // Each Timestamp is cast to Int64 and takes 8 bytes, matching the ReadInt64 calls
                // in Deserialize.
                bw.Write((Int64)_startTime);
                size += 8;

                bw.Write((Int64)_endTime);
                size += 8;

                bw.Write((Int64)_modifiedTime);
                size += 8;

                bw.Write(_deleted);
                size += 1; ;
            }

            return size;
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = 0;

            _last = br.ReadBoolean();
            size += 1;

            // A true flag ends the read after one byte, leaving every other field unchanged.
            if (!_last)
            {
                _categoryId = br.ReadInt32();
                size += 4;

                _name = br.ReadString();
                // The name is the only variable-width field, so its size comes from the helper's
                // UTF-8 count of the string just read.
                size += SerializationHelper.GetByteCount(_name, Encoding.UTF8);

                _id = br.ReadInt32();
                size += 4;

                _startTime = (Timestamp)br.ReadInt64();
                size += 8;

                _endTime = (Timestamp)br.ReadInt64();
                size += 8;

                _modifiedTime = (Timestamp)br.ReadInt64();
                size += 8;

                _deleted = br.ReadBoolean();
                size += 1;
            }

            return size;
        }

        /// <summary>
        /// Mirrors Serialize's tally: 1 when last is true, otherwise 1 + 4 + name bytes + 4 + 8 + 8
        /// + 8 + 1, so a name counting 6 bytes gives 40.
        /// </summary>
        public int Size(MessageVersion version)
        {
            int size = 0;

            size += 1;

            if (!_last)
            {
                size += 4;
                size += SerializationHelper.GetByteCount(_name, Encoding.UTF8);
                size += 4;
                size += 8;
                size += 8;
                size += 8;
                size += 1;
            }

            return size;
        }
    }

    /// <summary>
    /// Shares the base wire layout; it declares only the full constructor, so it has no
    /// parameterless form to create before Deserialize.
    /// </summary>
    internal class SpecialDayInfoNotificationMessage : SpecialDayInfoReplyMessage
    {
        public SpecialDayInfoNotificationMessage(int categoryId, String name, int id, Timestamp startTime, Timestamp endTime, Timestamp modifiedTime, bool deleted, bool last)
            : base(categoryId, name, id, startTime, endTime, modifiedTime, deleted, last)
        {
        }
    }
}
