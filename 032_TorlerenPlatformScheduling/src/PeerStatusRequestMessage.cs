/*
 * A status query with no body. Serialize writes nothing, Deserialize reads nothing and Size is
 * zero, so the three stay in step. ToString gives only the type name.
 */
using Torleren.Platform.Transport;
using System.IO;

namespace Torleren.Platform.Scheduling
{
    internal class PeerStatusRequestMessage : IMessage
    {
        public PeerStatusRequestMessage()
        {
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = 0;
            return (bytesWritten);
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = 0;
            return (bytesRead);
        }

        public int Size(MessageVersion version)
        {
            int size = 0;
            return (size);
        }
    }
}
