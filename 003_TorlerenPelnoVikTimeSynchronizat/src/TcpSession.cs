/*
 * Frames messages over one TCP socket and reads them on a background thread. Send serializes a
 * body, then writes id, length and body under a lock. Receive starts a thread that reads frames,
 * builds the message through CreateMessage and raises ReceivedEventHandler. Any end of reading
 * calls Disconnect, which runs once under the state lock, closes the stream and raises
 * DisconnectedEventHandler. An accepted socket starts out Connected; a client session gets its
 * socket only when Connect succeeds.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;

namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// One TCP connection of the time protocol. A message goes as its MessageId, the length of its body
    /// and the body. Connections are accepted by the TimeServer's listener, so a session neither listens
    /// nor holds child sessions.
    /// </summary>
    internal class TcpSession : ISession
    {
        /// <summary>
        /// Largest body accepted; the reply body is 16 bytes and the request body 0.
        /// </summary>
        private const int MaxMessageLength = 1024;

        private readonly IPAddress _address;
        private readonly int _port;
        /// <summary>
        /// Guards only the Connected check-and-set in Disconnect, so only one caller tears the
        /// session down.
        /// </summary>
        private readonly object _stateLock = new object();
        /// <summary>
        /// Keeps frames from two threads from interleaving on the stream.
        /// </summary>
        private readonly object _sendLock = new object();
        private Socket _socket;
        private NetworkStream _stream;
        private Thread _receiveThread;
        /// <summary>
        /// Volatile because Send and Receive read it without a lock from other threads.
        /// </summary>
        private volatile SessionStates _state;

        /// <summary>
        /// A session on an accepted connection.
        /// </summary>
        public TcpSession(Socket socket)
        {
            // The remote endpoint's text form names the session and its receive thread.
            Name = socket.RemoteEndPoint.ToString();
            _socket = socket;
            // The stream owns the socket, so closing the stream closes the socket too.
            _stream = new NetworkStream(socket, true);
            _state = SessionStates.Connected;
        }

        /// <summary>
        /// A client session; Connect opens it.
        /// </summary>
        public TcpSession(IPAddress address, int port, string name)
        {
            // Socket and stream stay null until Connect succeeds.
            Name = name;
            _address = address;
            _port = port;
        }

        public SessionStates State
        {
            get { return _state; }
        }

        public string Name { get; private set; }

        public int ServiceId
        {
            get { return 0; }
        }

        public short Version
        {
            get { return 1; }
        }

        public event EventHandler<SessionEventArgs> ConnectedEventHandler;
        public event EventHandler<SessionEventArgs> ConnectingEventHandler;
        public event EventHandler<SessionEventArgs> AcceptingEventHandler;
        public event EventHandler<SessionEventArgs> DisconnectedEventHandler;
        public event EventHandler<SessionEventArgs> DisconnectingEventHandler;
        public event EventHandler<SessionEventArgs> ReceivedEventHandler;
        public event EventHandler<SessionEventArgs> SentEventHandler;

        public void Listen()
        {
            throw new NotSupportedException();
        }

        public void Register(ISession child)
        {
            throw new NotSupportedException();
        }

        public void Unregister(ISession child)
        {
            throw new NotSupportedException();
        }

        /// <exception cref="SocketException">The connection could not be made.</exception>
        public void Connect()
        {
            // Using the address's own family lets both IPv4 and IPv6 addresses connect.
            var socket = new Socket(_address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(_address, _port);
            }
            catch (SocketException)
            {
                // On failure the socket is closed and the session's fields are left untouched.
                socket.Close();
                throw;
            }

            _socket = socket;
            _stream = new NetworkStream(socket, true);
            // Connect raises no event and starts no reading; the caller must call Receive.
            _state = SessionStates.Connected;
        }

        public void Disconnect()
        {
            // The receive thread and the owner may both call Disconnect; the second call finds the
            // state changed and returns.
            lock (_stateLock)
            {
                if (_state != SessionStates.Connected)
                {
                    return;
                }

                _state = SessionStates.Disconnected;
            }

            try
            {
                // Shutdown can fail if the peer has already gone; that is ignored so the close
                // below still runs.
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }

            // Closing the stream makes a blocked read on the receive thread fail, which ends its
            // loop; its own Disconnect call then returns early.
            _stream.Close();

            // The handler is copied to a local, and the event is raised outside the lock.
            var handler = DisconnectedEventHandler;
            if (handler != null)
            {
                handler(this, new SessionEventArgs());
            }
        }

        /// <summary>
        /// Starts reading messages; each raises ReceivedEventHandler.
        /// </summary>
        public bool Receive()
        {
            // Reading starts at most once per session, because _receiveThread is never cleared.
            if (_state != SessionStates.Connected || _receiveThread != null)
            {
                return false;
            }

            // A background thread does not keep the process alive.
            _receiveThread = new Thread(ReceiveMessages) { IsBackground = true, Name = "TimeSync " + Name };
            _receiveThread.Start();
            return true;
        }

        public bool Send(IMessage msg)
        {
            if (_state != SessionStates.Connected)
            {
                return false;
            }

            // The body is serialized first, so its length is known before the header and no lock
            // is held while the message serializes.
            var body = new MemoryStream();
            msg.Serialize(new BinaryWriter(body));

            lock (_sendLock)
            {
                try
                {
                    var writer = new BinaryWriter(_stream);
                    // The frame is a 4-byte id, a 4-byte length, then the body. A reply takes
                    // 4+4+16 = 24 bytes; a request takes 8.
                    writer.Write(msg.MessageId);
                    writer.Write((int)body.Length);
                    // GetBuffer may be longer than the data, so only Length bytes are written.
                    writer.Write(body.GetBuffer(), 0, (int)body.Length);
                    writer.Flush();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    // A write to a closed or broken stream returns false instead of throwing;
                    // teardown is left to the receive thread.
                    return false;
                }
            }

            return true;
        }

        private void ReceiveMessages()
        {
            var reader = new BinaryReader(_stream);
            try
            {
                while (true)
                {
                    // The length is read even for an unknown id, before the check below. End of
                    // stream throws EndOfStreamException, which is an IOException and ends the
                    // loop.
                    IMessage message = CreateMessage(reader.ReadInt32());
                    int length = reader.ReadInt32();
                    // The protocol has two small messages; anything else ends the session.
                    if (message == null || length < 0 || length > MaxMessageLength)
                    {
                        break;
                    }

                    // The body is read into its own stream, so a message that reads less than
                    // length cannot shift the framing. A short body throws EndOfStreamException,
                    // which ends the session.
                    message.Deserialize(new BinaryReader(new MemoryStream(reader.ReadBytes(length))));
                    var handler = ReceivedEventHandler;
                    if (handler != null)
                    {
                        // Handlers run on this receive thread, one message at a time.
                        handler(this, new SessionEventArgs(message));
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }

            // Whether the loop breaks or catches, the session ends here and
            // DisconnectedEventHandler fires.
            Disconnect();
        }

        /// <summary>
        /// An unknown id yields null, which makes ReceiveMessages end the session.
        /// </summary>
        private static IMessage CreateMessage(int messageId)
        {
            switch (messageId)
            {
                case RemoteTimeRequestMessage.Id:
                    return new RemoteTimeRequestMessage();
                case RemoteTimeReplyMessage.Id:
                    return new RemoteTimeReplyMessage();
                default:
                    return null;
            }
        }
    }
}
