using System.IO;
using Torleren.Platform.Net;

namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// Asks a time server for its local time; it has no body.
    /// </summary>
    public class RemoteTimeRequestMessage : IMessage
    {
        public const int Id = 1;

        public int Priority
        {
            get { return 0; }
        }

        public int MessageId
        {
            get { return Id; }
        }

        public short Version
        {
            get { return 1; }
        }

        public int Serialize(BinaryWriter bw)
        {
            return 0;
        }

        public int Deserialize(BinaryReader br)
        {
            return 0;
        }
    }
}
