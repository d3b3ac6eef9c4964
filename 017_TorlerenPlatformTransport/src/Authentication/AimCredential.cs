/*
 * Holds a user name and password and writes them as two length-prefixed strings with BinaryWriter.
 * Null input becomes empty, because BinaryWriter.Write(string) throws on null.
 */
using System.IO;
using System.Text;

namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// A user name and password. Wire layout: the two strings as BinaryWriter writes them.
    /// </summary>
    public class AimCredential : ICredential
    {
        public AimCredential()
        {
            UserName = string.Empty;
            Password = string.Empty;
        }

        public AimCredential(string userName, string password)
        {
            UserName = userName ?? string.Empty;
            Password = password ?? string.Empty;
        }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write(UserName);
            bw.Write(Password);
            // Returns the computed size rather than a count of bytes written, so it relies on Size
            // matching the strings as written.
            return Size(version);
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            UserName = br.ReadString();
            Password = br.ReadString();
            return Size(version);
        }

        public int Size(MessageVersion version)
        {
            // Each string is measured in UTF-8, matching a writer that uses BinaryWriter's default
            // encoding.
            return SerializationHelper.GetByteCount(UserName, Encoding.UTF8) + SerializationHelper.GetByteCount(Password, Encoding.UTF8);
        }
    }
}
