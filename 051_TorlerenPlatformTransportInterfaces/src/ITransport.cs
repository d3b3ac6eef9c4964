/*
 * Describes a connection's stream in the Begin/End asynchronous pattern. A host starts each of
 * connect, secure, send, receive and disconnect with a Begin call and a callback, then finishes it
 * with the matching End call on the IAsyncResult the callback receives.
 */
using System;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// One connection's byte stream, TCP/IP or named pipe, used asynchronously by a transport host.
    /// </summary>
    public interface ITransport
    {
        string RemoteAddress { get; }

        bool IsServer { get; }

        bool IsLocal { get; }

        int ClientRetryTime { get; }

        int HighWaterMark { get; }

        int LowWaterMark { get; }

        int PreferredSendBufferSize { get; }

        int ReceivedBufferSize { get; }

        string SecurityDescription { get; }

        SecurityMode SecurityMode { get; }

        bool BeginConnect(AsyncCallback connectCompletionHandler);

        bool EndConnect(IAsyncResult asyncResult);

        void CancelConnect();

        bool BeginDisconnect(AsyncCallback disconnectCompletionHandler);

        void EndDisconnect(IAsyncResult asyncResult);

        bool BeginSend(byte[] sendBuffer, int bytesToSend, AsyncCallback sendCompletionHandler);

        int EndSend(IAsyncResult asyncResult);

        /// <summary>
        /// offset is the position in receiveBuffer where received bytes go, and EndReceive returns
        /// how many bytes arrived.
        /// </summary>
        bool BeginReceive(byte[] receiveBuffer, int offset, AsyncCallback receiveCompletionHandler);

        int EndReceive(IAsyncResult asyncResult);

        bool BeginSecureConnection(AsyncCallback handler, bool useLocalACL);

        bool EndSecureConnection(IAsyncResult asyncResult);
    }
}
