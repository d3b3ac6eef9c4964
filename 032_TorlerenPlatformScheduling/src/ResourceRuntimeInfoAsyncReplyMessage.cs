/*
 * Carries one resource's runtime fields, tagged with the task id of an asynchronous exchange. The
 * layout is the Int64 task id, the resource name, an Int32 field count, and a key and a value
 * string for each field, with no last flag and no timestamp. Size adds up the same pieces that
 * Serialize writes.
 */
using Torleren.Platform.Transport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torleren.Platform.Scheduling
{
    internal class ResourceRuntimeInfoAsyncReplyMessage : IAsyncMessage
    {
        public ResourceRuntimeInfoAsyncReplyMessage(long taskId, string resourceName, Dictionary<string, IConvertible> fields)
        {
            _taskId = taskId;
            _resourceName = resourceName;
            _fields = fields;
        }

        /// <summary>
        /// Leaves the name and fields null. Serialize and Size dereference both, so only
        /// Deserialize or the three-argument constructor makes the message ready to send.
        /// </summary>
        public ResourceRuntimeInfoAsyncReplyMessage(long taskId)
        {
            _taskId = taskId;
        }

        public ResourceRuntimeInfoAsyncReplyMessage()
        {
        }

        public long TaskId
        {
            get { return (_taskId); }
        }

        public string ResourceName
        {
            get { return (_resourceName); }
        }

        public Dictionary<string, IConvertible> Fields
        {
            get { return (_fields); }
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = 0;
            bw.Write(_taskId);
            bytesWritten += sizeof(long);
            bw.Write(_resourceName);
            bytesWritten += SerializationHelper.GetByteCount(_resourceName, Encoding.UTF8);
            bw.Write((int)_fields.Count);
            bytesWritten += sizeof(int);
            foreach (KeyValuePair<string, IConvertible> kvp in _fields)
            {
                bw.Write(kvp.Key);
                bytesWritten += SerializationHelper.GetByteCount(kvp.Key, Encoding.UTF8);
                // Each value travels as its culture-dependent ToString() text.
                bw.Write(kvp.Value.ToString());
                bytesWritten += SerializationHelper.GetByteCount(kvp.Value.ToString(),Encoding.UTF8);
            }
            return (bytesWritten);
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = 0;
            // Keys compare with CurrentCultureIgnoreCase, so "Mode" and "mode" land on one entry,
            // the later value wins, and lookups ignore case. The operating-mode reply uses the
            // default case-sensitive comparer instead.
            _fields = new Dictionary<string, IConvertible>(StringComparer.CurrentCultureIgnoreCase);
            _taskId = br.ReadInt64();
            bytesRead += sizeof(long);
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
                // Values are kept as strings, whatever type they had when sent.
                _fields[key] = value;
            }
            return (bytesRead);
        }

        public int Size(MessageVersion version)
        {
            // Example: task id 7, name "R1" and no fields give 8 + bytes("R1") + 4.
            int size = 0;
            size += sizeof(long); //_taskId
            size += SerializationHelper.GetByteCount(_resourceName, Encoding.UTF8);
            size += sizeof(int); //_fields Count
            foreach (KeyValuePair<string, IConvertible> kvp in _fields)
            {
                size += SerializationHelper.GetByteCount(kvp.Key, Encoding.UTF8);
                size += SerializationHelper.GetByteCount(kvp.Value.ToString(), Encoding.UTF8);
            }
            return (size);
        }

        /// <summary>
        /// Returned by TaskId; it stays zero when the parameterless constructor is used until
        /// Deserialize sets it.
        /// </summary>
        private long _taskId;
        private string _resourceName;
        private Dictionary<string, IConvertible> _fields;
    }
}
