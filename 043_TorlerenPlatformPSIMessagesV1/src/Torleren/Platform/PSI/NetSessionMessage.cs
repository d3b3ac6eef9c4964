using System;
using System.IO;
using System.Threading;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// The base of the PSI requests and replies as the old connector (PSIConnector) sends and
    /// receives them over the sessions of Torleren.Platform.Net, whose messages carry a priority,
    /// an id and a version, and write themselves without a session version. They are version 1
    /// there, and write the layout of the newest message version.
    /// </summary>
    [Serializable]
    public abstract class NetSessionMessage : BaseRequestReplyMessage, Torleren.Platform.Net.IMessage
    {
        private const MessageVersion WireVersion = MessageVersion.V830_REV_0;
        private static int _lastId;
        private readonly int _netMessageId = Interlocked.Increment(ref _lastId);

        public int Priority { get { return 0; } }

        public int MessageId { get { return _netMessageId; } }

        public short Version { get { return 1; } }

        int Torleren.Platform.Net.ISelfSerializable.Serialize(BinaryWriter bw)
        {
            return Serialize(bw, WireVersion);
        }

        int Torleren.Platform.Net.ISelfSerializable.Deserialize(BinaryReader br)
        {
            return Deserialize(br, WireVersion);
        }
    }
}
