/*
 * Sends one resource's operating-mode fields, or an end marker, through a BinaryWriter. The layout
 * starts with a one-byte last flag. When the flag is false, the resource name follows, then an
 * Int32 field count, a key and a value string for each field, and finally the modified time as an
 * Int64. When the flag is true, the message ends after it. Serialize, Deserialize and Size branch
 * the same way, so their byte totals match, and the notification subclass reuses the layout
 * unchanged.
 */
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torleren.Platform.Scheduling
{
    internal class ResourceOperatingModeInfoReplyMessage : IMessage
    {
        public ResourceOperatingModeInfoReplyMessage(string resourceName, Dictionary<string, IConvertible> fields, Timestamp modifiedTime, bool last)
        {
            _resourceName = resourceName;
            _fields = fields;
            _modifiedTime = modifiedTime;
            _last = last;
        }

        /// <summary>
        /// This constructor leaves the name and fields null, and Serialize and Size need both when
        /// last is false, so pass true to build an end marker.
        /// </summary>
        public ResourceOperatingModeInfoReplyMessage(bool last)
        {
            _last = last;
        }

        /// <summary>
        /// Meant for receiving: Deserialize fills in the fields.
        /// </summary>
        public ResourceOperatingModeInfoReplyMessage()
        {
        }

        public string ResourceName
        {
            get { return (_resourceName); }
        }

        public Dictionary<string, IConvertible> Fields
        {
            get { return (_fields); }
        }

        public Timestamp ModifiedTime
        {
            get { return (_modifiedTime); }
        }

        public bool Last
        {
            get { return (_last); }
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = 0;
            bw.Write(_last);
            bytesWritten += 1;
            if (!_last)
            {
                bw.Write(_resourceName);
                bytesWritten += SerializationHelper.GetByteCount(_resourceName, Encoding.UTF8);
                bw.Write((int)_fields.Count);
                bytesWritten += sizeof(int);
                foreach (KeyValuePair<string, IConvertible> kvp in _fields)
                {
                    bw.Write(kvp.Key);
                    bytesWritten += SerializationHelper.GetByteCount(kvp.Key, Encoding.UTF8);
                    // Values go out as their ToString() text, which for numbers and dates follows
                    // the current culture, so 1.5 may be sent as "1,5". The receiver gets strings
                    // back, not the original types.
                    bw.Write(kvp.Value.ToString());
                    bytesWritten += SerializationHelper.GetByteCount(kvp.Value.ToString(),Encoding.UTF8);
                }
                bw.Write((long)_modifiedTime);
                bytesWritten += sizeof(long);
            }
            return (bytesWritten);
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = 0;
            // A fresh dictionary with the default case-sensitive comparer replaces any earlier
            // fields. For an end marker it stays empty, while the name and modified time keep
            // whatever values they already had.
            _fields = new Dictionary<string, IConvertible>();
            _last = br.ReadBoolean();
            bytesRead += 1;
            if (!_last)
            {
                _resourceName = br.ReadString();
                bytesRead += SerializationHelper.GetByteCount(_resourceName, Encoding.UTF8);
                int count = br.ReadInt32();
                bytesRead += sizeof(int);
                for (int i = 0; i < count; i++)
                {
                    string key = br.ReadString();
                    bytesRead += SerializationHelper.GetByteCount(key, Encoding.UTF8);
                    string value = br.ReadString();
                    bytesRead += SerializationHelper.GetByteCount(value, Encoding.UTF8);
                    // A repeated key overwrites the earlier entry, and each value is stored as a
                    // string, which implements IConvertible.
                    _fields[key] = value;
                }
                _modifiedTime = (Timestamp)br.ReadInt64();
                bytesRead += sizeof(long);
            }
            return (bytesRead);
        }

        public int Size(MessageVersion version)
        {
            // Example: name "R1" with one field Mode=Auto gives 1 + bytes("R1") + 4 +
            // bytes("Mode") + bytes("Auto") + 8, where bytes is SerializationHelper's UTF-8 count.
            // An end marker is just 1.
            int size = 0;
            size += 1; //_last
            if (!_last)
            {
                size += SerializationHelper.GetByteCount(_resourceName, Encoding.UTF8);
                size += sizeof(int); //_fields Count
                foreach (KeyValuePair<string, IConvertible> kvp in _fields)
                {
                    size += SerializationHelper.GetByteCount(kvp.Key, Encoding.UTF8);
                    size += SerializationHelper.GetByteCount(kvp.Value.ToString(), Encoding.UTF8);
                }
                size += sizeof(long); //_modifiedTime
            }
            return (size);
        }

        private string _resourceName;
        private Dictionary<string, IConvertible> _fields;
        private Timestamp _modifiedTime;
        private bool _last;
    }

    internal class ResourceOperatingModeInfoNotificationMessage : ResourceOperatingModeInfoReplyMessage
    {
        public ResourceOperatingModeInfoNotificationMessage(string resourceName, Dictionary<string, IConvertible> fields, Timestamp modifiedTime, bool last)
            : base(resourceName, fields, modifiedTime, last)
        {
        }
    }
}
