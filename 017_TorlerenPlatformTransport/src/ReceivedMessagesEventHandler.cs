/*
 * Internal callback signature that delivers a queue of received messages together with a received
 * message id.
 */
using System.Collections.Generic;

namespace Torleren.Platform.Transport
{
    delegate void ReceivedMessagesEventHandler(Queue<IMessage> messages, uint receivedMessageId);
}
