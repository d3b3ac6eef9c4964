/*
 * Reports a peer's RunState as one 4-byte integer. Serialize writes the enum's numeric value,
 * Deserialize casts it back, and Size is always 4.
 */
using Torleren.Platform.Transport;
using System.IO;

namespace Torleren.Platform.Scheduling
{
    internal class PeerStatusReplyMessage : IMessage
    {
        public PeerStatusReplyMessage(RunState state)
        {
            _state = state;
        }

        public RunState State
        {
            get { return (_state); }
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = 0;
            bw.Write((int)_state);
            bytesWritten += sizeof(int);
            return (bytesWritten);
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = 0;
            // The cast accepts any Int32, so a value with no named RunState member comes through
            // unchanged.
            _state = (RunState)br.ReadInt32();
            bytesRead += sizeof(int);
            return (bytesRead);
        }

        public int Size(MessageVersion version)
        {
            int size = 0;
            size += sizeof(int); //_state
            return (size);
        }

        /// <summary>
        /// Set by the constructor and replaced by Deserialize.
        /// </summary>
        private RunState _state;
    }
}
