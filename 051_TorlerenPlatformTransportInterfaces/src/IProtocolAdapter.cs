using System;
using System.Collections.Generic;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Packs messages into packets for sending and unpacks received packets, for one protocol version.
    /// </summary>
    public interface IProtocolAdapter : IDisposable
    {
        byte[] SendBuffer { get; }

        byte[] ReceiveBuffer { get; }

        Queue<IMessage> PendingMessages { get; }

        int HeartBeatPeriod { get; }

        int HeartBeatTimeout { get; }

        bool MessagesToSend { get; }

        int PreferredSendSize { get; }

        bool FullPacketToSend(Queue<IMessage> sendQueue, int sendQueueSize);

        int PrepareSendBuffer(Queue<IMessage> sendQueue, ref int sendQueueSize);

        Queue<IMessage> ExtractMessages(int receivedBytes, ref int offset);
    }
}
