/*
 * A name-keyed request that puts an Int64 task id in front of the base message's layout. The last
 * flag is fixed at false, and the modified-time option is off for every version.
 */
using Torleren.Platform.Transport;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torleren.Platform.Scheduling
{
    internal class ResourceRuntimeInfoAsyncRequestMessage : NameBasedKeyMessage, IAsyncMessage
    {
        public ResourceRuntimeInfoAsyncRequestMessage(long taskId, List<ISynchronisable<string>> resources)
            : base(resources, resources.Count, false)
        {
            _taskId = taskId;
        }

        public long TaskId
        {
            get { return (_taskId); }
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public override bool SerialiseModifiedTime(MessageVersion version)
        {
            return (false);
        }

        /// <summary>
        /// The task id must be written first here and read first in Deserialize, because both
        /// methods hand the remaining bytes to the base. Size adds the same 8 bytes to the base
        /// size.
        /// </summary>
        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = 0;
            bw.Write(_taskId);
            bytesWritten += sizeof(long);
            bytesWritten += base.Serialize(bw, version);
            return (bytesWritten);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = 0;
            _taskId = br.ReadInt64();
            bytesRead += sizeof(long);
            bytesRead += base.Deserialize(br, version);
            return (bytesRead);
        }

        public override int Size(MessageVersion version)
        {
            int size = 0;
            size += sizeof(long); //_taskId
            size += base.Size(version);
            return (size);
        }

        private long _taskId;
    }
}
