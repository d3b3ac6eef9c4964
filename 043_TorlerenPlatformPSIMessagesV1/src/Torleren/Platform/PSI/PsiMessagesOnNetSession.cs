using System.IO;
using System.Threading;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// The old connector (PSIConnector) sends and receives these messages over the sessions of
    /// Torleren.Platform.Net, whose messages carry a priority, an id and a version, and write
    /// themselves without a session version. They are version 1 there, and write the layout of
    /// the newest message version.
    /// </summary>
    internal static class NetSessionMessage
    {
        internal const short Version = 1;
        internal const MessageVersion WireVersion = MessageVersion.V830_REV_0;
        private static int _lastId;

        internal static int NextId()
        {
            return Interlocked.Increment(ref _lastId);
        }
    }

    public abstract partial class BasePsiRequestMessage : Torleren.Platform.Net.IMessage
    {
        private readonly int _netMessageId = NetSessionMessage.NextId();

        public int Priority { get { return 0; } }

        public int MessageId { get { return _netMessageId; } }

        public short Version { get { return NetSessionMessage.Version; } }

        int Torleren.Platform.Net.ISelfSerializable.Serialize(BinaryWriter bw)
        {
            return Serialize(bw, NetSessionMessage.WireVersion);
        }

        int Torleren.Platform.Net.ISelfSerializable.Deserialize(BinaryReader br)
        {
            return Deserialize(br, NetSessionMessage.WireVersion);
        }
    }

    public abstract partial class BasePsiReplyMessage : Torleren.Platform.Net.IMessage
    {
        private readonly int _netMessageId = NetSessionMessage.NextId();

        public int Priority { get { return 0; } }

        public int MessageId { get { return _netMessageId; } }

        public short Version { get { return NetSessionMessage.Version; } }

        int Torleren.Platform.Net.ISelfSerializable.Serialize(BinaryWriter bw)
        {
            return Serialize(bw, NetSessionMessage.WireVersion);
        }

        int Torleren.Platform.Net.ISelfSerializable.Deserialize(BinaryReader br)
        {
            return Deserialize(br, NetSessionMessage.WireVersion);
        }
    }
}
