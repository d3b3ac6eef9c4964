using System.IO;

namespace Torleren.Platform.Net.Message
{
    /// <summary>
    /// The first message on a new connection: it names the store (the session manager) of the end
    /// that opened it, which the accepting end takes as the session's PeerId.
    /// </summary>
    public class IdentifyMessage : IMessage
    {
        public IdentifyMessage(int serviceId)
        {
            ServiceId = serviceId;
        }

        public int ServiceId { get; private set; }

        public int Priority
        {
            get { return 0; }
        }

        public int MessageId
        {
            get { return 0; }
        }

        public short Version
        {
            get { return 1; }
        }

        public int Serialize(BinaryWriter bw)
        {
            bw.Write(ServiceId);
            return 4;
        }

        public int Deserialize(BinaryReader br)
        {
            ServiceId = br.ReadInt32();
            return 4;
        }
    }
}
