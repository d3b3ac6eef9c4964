/*
 * Carries one SystemTime as the body of message id 2. It is written as eight 16-bit fields in a
 * fixed order that Deserialize reads back in the same order.
 */
using System.IO;
using Torleren.Platform.Net;

namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// A time server's answer to a RemoteTimeRequestMessage: its local time when it handled the request.
    /// </summary>
    public class RemoteTimeReplyMessage : IMessage
    {
        /// <summary>
        /// TcpSession.CreateMessage maps this id back to this class on receipt.
        /// </summary>
        public const int Id = 2;

        private SystemTime _time;

        /// <summary>
        /// Used by the receiving side, which fills the time through Deserialize.
        /// </summary>
        public RemoteTimeReplyMessage()
        {
        }

        public RemoteTimeReplyMessage(SystemTime time)
        {
            _time = time;
        }

        public SystemTime Time
        {
            get { return _time; }
        }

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
            // The field order here must match Deserialize exactly, because the body carries no
            // field tags.
            bw.Write(_time.Year);
            bw.Write(_time.Month);
            bw.Write(_time.DayOfWeek);
            bw.Write(_time.Day);
            bw.Write(_time.Hour);
            bw.Write(_time.Minute);
            bw.Write(_time.Second);
            bw.Write(_time.Milliseconds);
            // Eight ushorts make 16 bytes. TcpSession.Send frames by the bytes actually written,
            // not by this return value.
            return 16;
        }

        public int Deserialize(BinaryReader br)
        {
            // A body shorter than 16 bytes makes ReadUInt16 throw EndOfStreamException.
            _time.Year = br.ReadUInt16();
            _time.Month = br.ReadUInt16();
            _time.DayOfWeek = br.ReadUInt16();
            _time.Day = br.ReadUInt16();
            _time.Hour = br.ReadUInt16();
            _time.Minute = br.ReadUInt16();
            _time.Second = br.ReadUInt16();
            _time.Milliseconds = br.ReadUInt16();
            return 16;
        }
    }
}
