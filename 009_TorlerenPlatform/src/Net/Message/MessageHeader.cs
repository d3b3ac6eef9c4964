using System;
using System.IO;

namespace Torleren.Platform.Net.Message
{
    /// <summary>
    /// Header of one framed block of messages. Wire layout (HeaderLength bytes): data length
    /// (Int32), message id (Int32), flags (Int16: 1 = acknowledgement, 2 = compressed body).
    /// An acknowledgement block carries the headers of the blocks it acknowledges as its messages.
    /// </summary>
    public class MessageHeader : IMessage
    {
        private const short AckFlag = 0x01;
        private const short CompressionFlag = 0x02;

        public MessageHeader()
        {
            LastUpdate = DateTime.Now;
        }

        public MessageHeader(int messageId)
            : this()
        {
            MessageId = messageId;
        }

        public static int HeaderLength
        {
            get { return 10; }
        }

        public int DataLength { get; set; }

        public int MessageId { get; private set; }

        public bool MessageAck { get; set; }

        public bool UseCompression { get; set; }

        /// <summary>
        /// When the block was made; the acknowledgement delay is measured from it.
        /// </summary>
        public DateTime LastUpdate { get; private set; }

        public MessageBuffer Message { get; set; }

        public int Priority
        {
            get { return 0; }
        }

        public short Version
        {
            get { return 1; }
        }

        public int Serialize(BinaryWriter bw)
        {
            bw.Write(DataLength);
            bw.Write(MessageId);
            bw.Write((short)((MessageAck ? AckFlag : 0) | (UseCompression ? CompressionFlag : 0)));
            return HeaderLength;
        }

        public int Deserialize(BinaryReader br)
        {
            DataLength = br.ReadInt32();
            MessageId = br.ReadInt32();
            short flags = br.ReadInt16();
            MessageAck = (flags & AckFlag) != 0;
            UseCompression = (flags & CompressionFlag) != 0;
            return HeaderLength;
        }

        public override string ToString()
        {
            return string.Format("MessageHeader Id={0} Ack={1} Length={2}", MessageId, MessageAck, DataLength);
        }
    }
}
