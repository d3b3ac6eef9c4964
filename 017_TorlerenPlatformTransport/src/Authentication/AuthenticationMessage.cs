using System.IO;

namespace Torleren.Platform.Transport.Authentication
{
    public enum AuthenticationStep : byte
    {
        Request = 0,
        Accepted = 1,
        Rejected = 2,
    }

    /// <summary>
    /// One step of the credential exchange: the client's request with its credential, or the
    /// server's answer (with an empty credential).
    /// Wire layout: the step (1 byte), then the credential.
    /// </summary>
    public class AuthenticationMessage<TCredential> : IMessage where TCredential : ICredential, new()
    {
        public AuthenticationMessage()
        {
            Credential = new TCredential();
        }

        public AuthenticationMessage(AuthenticationStep step, TCredential credential)
        {
            Step = step;
            Credential = credential;
        }

        public AuthenticationStep Step { get; private set; }

        public TCredential Credential { get; private set; }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write((byte)Step);
            return 1 + Credential.Serialize(bw, version);
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            Step = (AuthenticationStep)br.ReadByte();
            Credential = new TCredential();
            return 1 + Credential.Deserialize(br, version);
        }

        public int Size(MessageVersion version)
        {
            return 1 + Credential.Size(version);
        }
    }
}
