using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// A request that waits for a reply: it carries the id of the waiting task, which the reply
    /// sends back. The task id is written first.
    /// </summary>
    [Serializable]
    public abstract class AsyncPsiRequestMessage : BasePsiRequestMessage, IAsyncMessage
    {
        private Int64 _taskId;

        public AsyncPsiRequestMessage(Int64 taskId)
        {
            _taskId = taskId;
        }

        public AsyncPsiRequestMessage()
        {
        }

        public Int64 TaskId
        {
            get { return _taskId; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write(_taskId);
            return sizeof(Int64);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            _taskId = br.ReadInt64();
            return sizeof(Int64);
        }

        public override int Size(MessageVersion version)
        {
            return sizeof(Int64);
        }
    }

    /// <summary>
    /// The reply to an <see cref="AsyncPsiRequestMessage"/>, carrying the request's task id.
    /// </summary>
    [Serializable]
    public abstract class AsyncPsiReplyMessage : BasePsiReplyMessage, IAsyncMessage
    {
        private Int64 _taskId;

        public AsyncPsiReplyMessage(Int64 taskId)
        {
            _taskId = taskId;
        }

        public AsyncPsiReplyMessage()
        {
        }

        public Int64 TaskId
        {
            get { return _taskId; }
        }

        public override Boolean IsAsyncMessage { get { return true; } }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write(_taskId);
            return sizeof(Int64);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            _taskId = br.ReadInt64();
            return sizeof(Int64);
        }

        public override int Size(MessageVersion version)
        {
            return sizeof(Int64);
        }
    }
}
