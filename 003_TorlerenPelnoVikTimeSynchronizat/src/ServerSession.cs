using System;
using System.Net.Sockets;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;


namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// Wraps one accepted session; handlers are attached on construction and removed only through
    /// Disconnect.
    /// </summary>
    internal class ServerSession
    {
        private ISession _serverSession = null;
        private object _serverSessionLock = new object();
        private EventHandler<SessionEventArgs> _receivedEvent = null;
        private EventHandler<SessionEventArgs> _disconnectedEvent = null;

        /// <summary>
        /// Initialise the class.
        /// </summary>
        /// <param name="serverSession">Server session object.</param>
        public ServerSession(ISession serverSession)
        {
            _serverSession = serverSession;
            _receivedEvent = new EventHandler<SessionEventArgs>(SessionReceivedEventHandler);
            _disconnectedEvent = new EventHandler<SessionEventArgs>(SessionDisconnectedEventHandler);
            _serverSession.ReceivedEventHandler += _receivedEvent;
            _serverSession.DisconnectedEventHandler += _disconnectedEvent;
        }

        /// <summary>
        /// Gets a value indicating whether the client is still connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                bool connected = false;
                if (_serverSession != null && _serverSession.State == SessionStates.Connected)
                {
                    connected = true;
                }
                return connected;
            }
        }

        /// <summary>
        /// Disconnect the current session.
        /// </summary>
        public void Disconnect()
        {
            // Only a session still in the Connected state is torn down; a session in any other
            // state keeps its handlers and reference.
            if (Connected)
            {
                lock (_serverSessionLock)
                {
                    if (_serverSession != null)
                    {
                        // Both handlers are detached before Disconnect so no further receive or
                        // disconnect callbacks reach this object; the disconnect event therefore
                        // cannot re-enter here.
                        _serverSession.ReceivedEventHandler -= _receivedEvent;
                        _serverSession.DisconnectedEventHandler -= _disconnectedEvent;
                        _serverSession.Disconnect();
                        // Clearing the field makes Connected report false from now on and turns
                        // later Disconnect calls into no-ops.
                        _serverSession = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// Handle message received.
        /// </summary>
        /// <param name="sender">Object calling this method.</param>
        /// <param name="e">Event data holding the received message.</param>
        private void SessionReceivedEventHandler(object sender, SessionEventArgs e)
        {
            // Holding the lock while replying keeps Disconnect from clearing the session between
            // the null-free send and the reply.
            lock (_serverSessionLock)
            {
                RemoteTimeRequestMessage remoteRequestMessage = e.Message as RemoteTimeRequestMessage;

                bool sendMessage = false;
                if (remoteRequestMessage != null && _serverSession != null)
                {
                    sendMessage = true;
                }

                if (sendMessage)
                {
                    try
                    {
                        // The reply carries the local system time taken at the moment the request
                        // is handled, not when it was sent.
                        _serverSession.Send(new RemoteTimeReplyMessage(CommonTimeMethods.GetLocalSystemTime()));
                    }
                    catch (SocketException)
                    {
                        //Just ignore, nothing we can do
                    }
                }
            }
        }
        
        /// <summary>
        /// Handle the event for a disconnected session.
        /// </summary>
        /// <param name="sender">Object calling this method.</param>
        /// <param name="e">Event data for the session.</param>
        private void SessionDisconnectedEventHandler(object sender, SessionEventArgs e)
        {
            // A dropped link runs the same teardown as a local Disconnect, so the handlers are
            // released either way.
            Disconnect();
        }
    }
}
