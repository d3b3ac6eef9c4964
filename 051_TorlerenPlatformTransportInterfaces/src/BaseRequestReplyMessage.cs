using System;
using System.IO;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// The base of request and reply messages: each subclass writes, reads and sizes its own
    /// fields for the message version of the session.
    /// </summary>
    [Serializable]
    public abstract class BaseRequestReplyMessage : IMessage
    {
        public abstract int Serialize(BinaryWriter bw, MessageVersion version);

        public abstract int Deserialize(BinaryReader br, MessageVersion version);

        public abstract int Size(MessageVersion version);
    }
}
