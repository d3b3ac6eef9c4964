/*
 * A request with no payload. Serialize and Deserialize touch no bytes and Size is zero, so the
 * message type alone carries its meaning.
 */
using Torleren.Platform.Transport;
using System.IO;

namespace Torleren.Platform.Scheduling
{
    internal class ModifiedSpecialDayCategoryRequestMessage : IMessage
    {
        public ModifiedSpecialDayCategoryRequestMessage()
        {
        }

        /// <summary>
        /// Type does not implement IFormattable, so string.Format ignores the x format here and the
        /// text is "#_, Type=" followed by the type's full name.
        /// </summary>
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
