/*
 * Accepts TCP connections on all interfaces and keeps a ServerSession for each. Each accept
 * callback re-arms the next accept and queues the accepted socket as a task. That task wraps the
 * socket in a TcpSession and starts reading. Dispose stops the listener and disconnects every
 * session under the same lock as AddSession. The _disposed flag makes late accepts and queued
 * tasks close their sockets instead.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// Makes the local time available to other computers: listens on the service port and answers each
    /// RemoteTimeRequestMessage with a RemoteTimeReplyMessage through a ServerSession.
    /// </summary>
    public class TimeServer : IDisposable
    {
        private readonly ITaskQueue _taskQueue;
        private readonly int _port;
        /// <summary>
        /// The list also serves as the lock shared by Dispose and AddSession.
        /// </summary>
        private readonly List<ServerSession> _sessions = new List<ServerSession>();
        private TcpListener _listener;
        /// <summary>
        /// Volatile because Accepted reads it without taking the lock.
        /// </summary>
        private volatile bool _disposed;

        public TimeServer(ITaskManager taskManager, ITaskQueue taskQueue, int port)
        {
            _taskQueue = taskQueue;
            _port = port;
        }

        /// <exception cref="SocketException">The port cannot be listened on.</exception>
        public void Start()
        {
            _listener = new TcpListener(IPAddress.Any, _port);
            _listener.Start();
            // Only the first accept is armed here; each callback arms the next.
            _listener.BeginAcceptSocket(Accepted, null);
        }

        public void Dispose()
        {
            lock (_sessions)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                if (_listener != null)
                {
                    // Stopping the listener completes the pending accept; Accepted then sees
                    // _disposed and does not re-arm.
                    _listener.Stop();
                }

                foreach (ServerSession session in _sessions)
                {
                    session.Disconnect();
                }

                _sessions.Clear();
            }
        }

        private void Accepted(IAsyncResult result)
        {
            Socket socket = null;
            try
            {
                // On failure socket stays null, and only the disposal check and re-arming follow.
                socket = _listener.EndAcceptSocket(result);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }

            if (_disposed)
            {
                if (socket != null)
                {
                    socket.Close();
                }

                return;
            }

            // The next accept is re-armed before this socket is handed off, so accepting is not
            // delayed.
            _listener.BeginAcceptSocket(Accepted, null);
            if (socket != null)
            {
                // Session setup runs on the task queue rather than the accept callback's thread.
                new Task(_taskQueue, delegate(Task thisTask) { AddSession(socket); }).Enqueue();
            }
        }

        /// <summary>
        /// Wraps an accepted connection; sessions whose clients have gone are dropped.
        /// </summary>
        private void AddSession(Socket socket)
        {
            lock (_sessions)
            {
                if (_disposed)
                {
                    socket.Close();
                    return;
                }

                // Closed sessions are pruned only here, when a new connection arrives.
                _sessions.RemoveAll(session => !session.Connected);
                var tcpSession = new TcpSession(socket);
                _sessions.Add(new ServerSession(tcpSession));
                // Reading starts inside the lock after Add, so a concurrent Dispose always finds
                // and disconnects this session.
                tcpSession.Receive();
            }
        }
    }
}
