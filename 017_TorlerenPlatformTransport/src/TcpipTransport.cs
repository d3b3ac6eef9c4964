/*
 * Carries TCP traffic for the stream transport base class, working either as a client that
 * connects out or as the server side of an accepted socket. The client constructor resolves the
 * endpoint in advance. BeginCreateStream and EndCreateStream then create the socket, connect it,
 * set NoDelay and keep-alive, and wrap it in a NetworkStream that owns the socket. The server
 * constructor wraps an accepted socket directly. Disconnecting shuts the socket down and runs
 * Disconnect on a thread-pool task whose completion drives the base class callback.
 * CleanupConnection closes the socket and clears the cached Identity string, which is rebuilt from
 * the current endpoints when next read.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;

namespace Torleren.Platform.Transport
{
    public class TcpipTransport : StreamTransport<NetworkStream>, ITransport
    {
        private Socket _socket;
        /// <summary>
        /// Holds the remote endpoint on the client side and the local endpoint on the server side.
        /// </summary>
        private readonly IPEndPoint _endPoint = null;

        private string _identity = null;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Torleren.Platform.Transport.TcpipTransport"/> class
        /// acting as a client.
        /// </summary>
        /// <param name="TaskQueue">The worker which the transports should use tasks to process transports</param>
        /// <param name="address">The address of the server.</param>
        /// <param name="port">The TCP port of the server.</param>
        public TcpipTransport(ITaskQueue taskQueue, string hostName, string ipAddress, int port, IDiagnosticService diagnostics, ISecureStreamConfigurationFactory secureStreamConfigurationFactory = null)
            : base(taskQueue, hostName ?? ipAddress, FormatRemoteAddress(ipAddress, port), String.Empty, diagnostics, secureStreamConfigurationFactory: secureStreamConfigurationFactory)
        {
            // Resolves the endpoint before any connect, so an unresolvable host fails at
            // construction with a SocketException.
            _endPoint = TcpipHelper.CreateEndPoint(ipAddress, port);
            this.IsLocal = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Torleren.Platform.Transport.TcpipTransport"/> class
        /// acting as a server.
        /// </summary>
        /// <param name="TaskQueue">The worker which the transports should use tasks to process transports</param>
        /// <param name="serverSocket">The server socket</param>
        public TcpipTransport(ITaskQueue taskQueue, Socket serverSocket, ISecureConnectionWorkerDiagnosticService diagnostics, ISecureStreamConfigurationFactory secureStreamConfigurationFactory = null)
    : base(taskQueue,
          serverSocket != null ? ((IPEndPoint)serverSocket.RemoteEndPoint).Address.ToString() : String.Empty,
          serverSocket?.RemoteEndPoint.ToString(),
          serverSocket != null ? new NetworkStream(serverSocket, true) : null, diagnostics, secureStreamConfigurationFactory: secureStreamConfigurationFactory)

        {
            if (serverSocket == null)
            {
                throw new ArgumentNullException("serverSocket");
            }
            else
            {
                _socket = serverSocket;
                // The local endpoint is kept here, while the remote address goes to the base as
                // the identity.
                _endPoint = (IPEndPoint)_socket.LocalEndPoint;

                _socket.NoDelay = TcpipTransportSettings.Default.SocketNoDelay;
                TcpipHelper.SetKeepAliveValues(ref _socket);

                this.IsLocal = false;
            }
        }

        ~TcpipTransport()
        {
            // Just warn us of a socket leak issue for production code - it often happens on tear down and is not necessary to complain about in that situation (not easy to add version defines either as the assemblies are shared).
            if (_socket != null)
            {
                // A socket still set here means CleanupConnection never ran, since DestroySocket
                // clears the field.
                Logger.Write("TcpipTransport::~TcpipTransport() leaked socket resource", Category.Unknown, TraceEventType.Stop, "Transport");
            }   
        }

        public int PreferredSendBufferSize
        {
            get
            {
                return TcpipHelper.MTU;
            }
        }

        public int ReceivedBufferSize
        {
            get
            {
                return TcpipHelper.ReceiveBufferSize;
            }
        }

        public string Identity
        {
            get
            {
                // Built on first read and cached. Setting the field to null after connect and
                // cleanup forces a rebuild with the current endpoints.
                if (_identity == null)
                {
                    var localEndPoint = (_socket != null ? (IPEndPoint)(_socket.LocalEndPoint) : new IPEndPoint(0, 0));
                    var remoteEndPoint = IsServer ? (_socket != null ? (IPEndPoint)(_socket.RemoteEndPoint) : new IPEndPoint(0, 0)) : _endPoint;
                    var input = IsServer ? remoteEndPoint : localEndPoint;
                    var output = IsServer ? localEndPoint : remoteEndPoint;

                    _identity = String.Format
                        (
                            CultureInfo.InvariantCulture,
                            IsServer ? "[{0}:{1} --> {2}:{3} SERVER #{4}]" : "[CLIENT {0}:{1} --> {2}:{3} #{4}]",
                            input.Address,
                            input.Port,
                            output.Address,
                            output.Port,
                            Instance
                        );
                }

                return _identity;
            }
            private set
            {
                _identity = value;
            }
        }

        public override string ToString()
        {
            return this.Identity;
        }

        protected override bool BeginCreateStream(AsyncCallback connectCompletionHandler)
        {
            // Each connect attempt needs a fresh socket; CleanupConnection must run first to clear
            // the previous one.
            if (_socket != null)
            {
                throw new InvalidOperationException("Socket was created before connect.");
            }

            _socket = TcpipHelper.CreateSocket(_endPoint.AddressFamily);

            // Reports true once the asynchronous connect has started; connect errors surface later
            // from EndConnect.
            return (_socket.BeginConnect(_endPoint, connectCompletionHandler, null) != null);
        }

        protected override NetworkStream EndCreateStream(IAsyncResult asyncResult)
        {
            if (_socket == null)
            {
                return null;
            }
            else
            {
                // Rethrows any connect failure before the socket options are applied.
                _socket.EndConnect(asyncResult);
                _socket.NoDelay = TcpipTransportSettings.Default.SocketNoDelay;
                TcpipHelper.SetKeepAliveValues(ref _socket);

                // Drops a cached identity built before connect, when the local port was not yet
                // known.
                this.Identity = null;
                return new NetworkStream(_socket, true);
            }
        }

        protected override bool BeginSpecificDisconnect(AsyncCallback disconnectCompletionHandler)
        {
            if (_socket == null)
            {
                return false;
            }
            else
            {
                // Shuts down both directions before disconnecting so no more data is sent or
                // received.
                _socket.Shutdown(SocketShutdown.Both);
                // Disconnect runs as a task: Mono's BeginDisconnect may never complete while a write is pending.
                Socket socket = _socket;
                // Copies the socket into a local so the task keeps a reference even after
                // CleanupConnection nulls the field. The continuation passes the finished Task,
                // which is also an IAsyncResult, to the handler.
                return (System.Threading.Tasks.Task.Run(() => socket.Disconnect(false)).ContinueWith(t => disconnectCompletionHandler(t)) != null);
            }
        }

        protected override void EndSpecificDisconnect(IAsyncResult asyncResult)
        {
            // The result is the Task from BeginSpecificDisconnect; waiting on it rethrows any
            // exception from Disconnect.
            if (_socket != null)
            {
                ((System.Threading.Tasks.Task)asyncResult).GetAwaiter().GetResult();
            }
        }

        protected override void CleanupConnection()
        {
            // The base cleanup runs before the socket is closed and the field nulled.
            base.CleanupConnection();

            TcpipHelper.DestroySocket(ref _socket);

            this.Identity = null;
        }

        private static string FormatRemoteAddress(string address, int port)
        {
            // Port 0 leaves the address bare. Otherwise an IP literal is formatted by IPEndPoint,
            // so "::1" and 80 give "[::1]:80", while a host name gives "host:80".
            if (port == 0) return address;

            if (IPAddress.TryParse(address, out var ip))
            {
                var ep = new IPEndPoint(ip, port);
                return ep.ToString();
            }
            else
            {
                return $"{address}:{port}";
            }
        }
    }
}
