/*
 * Accepts inbound TCP connections on a resolved endpoint and hands each one on as a new
 * TcpipTransport. Startup creates the socket and a repeating timer task that keeps running
 * Listening until bind and listen succeed. Listening then starts the accept loop: each completed
 * accept is queued on the task queue, turned into a transport and passed to OnAccepted, and the
 * next accept is started. If starting the next accept fails, the timer is restarted so Listening
 * retries. Shutdown stops the timer, closes the socket and marks the listener Closed, and pending
 * accept callbacks then see the closed or replaced socket and return.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;

namespace Torleren.Platform.Transport
{
    public class TcpipListener : TransportListener
    {
        private Socket _socket;
        private IPEndPoint _endPoint;

        private TimerTask _listenTimerTask = null;
        private ISecureStreamConfigurationFactory _sslStreamConfigurationFactory;
        private readonly ISecureConnectionWorkerDiagnosticService _diagnostics = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="Torleren.Platform.Transport.TcpipListener"/> class.
        /// </summary>
        /// <param name="TaskQueue">The worker which the listener should use tasks to process transports</param>
        public TcpipListener(ITaskQueue taskQueue, ITaskManager taskManager, string ipAddress, int port, IDiagnosticService diagnostics, ISecureStreamConfigurationFactory sslStreamConfigurationFactory = null)
            : base(taskQueue, taskManager)
        {
            // The address is resolved here, so an unresolvable address throws a SocketException
            // from the constructor, not at startup.
            _endPoint = TcpipHelper.CreateEndPoint(ipAddress, port);
            _sslStreamConfigurationFactory = sslStreamConfigurationFactory;
            // A null diagnostics argument throws. Otherwise it is wrapped once, and every accepted
            // transport shares the wrapper.
            _diagnostics = new SecureConnectionWorkerDiagnosticService(diagnostics ?? throw new ArgumentNullException("diagnostics"));
        }

        /// <summary>
        /// Execute the startup tasks in a Queue
        /// </summary>
        protected override void Startup(Task startupTask)
        {
            // Reuses an existing socket, so a socket that is already bound skips Bind in
            // Listening.
            if (_socket == null)
            {
                _socket = TcpipHelper.CreateSocket(_endPoint.AddressFamily);
            }

            // The same interval is used as due time and period, so a failed bind or listen is
            // retried every ListenerRetryTime until Listening stops the timer.
            _listenTimerTask = new TimerTask(TcpipTransportSettings.Default.ListenerRetryTime, TcpipTransportSettings.Default.ListenerRetryTime, this.TaskQueue, Listening);

            ((BaseTask)_listenTimerTask).Execute();
        }

        /// <summary>
        /// Execute the shutdown tasks in a Queue
        /// </summary>
        protected override void Shutdown(Task shutdownTask)
        {
            // The timer is stopped before the socket is closed so Listening cannot run against a
            // socket that has been cleared.
            if (_listenTimerTask != null)
            {
                _listenTimerTask.Stop();
                _listenTimerTask.Dispose();
                _listenTimerTask = null;
            }

            if (_socket != null)
            {
                TcpipHelper.DestroySocket(ref _socket);
            }

            this.State = ConnectionState.Closed;
        }

        // Start listen async command
        private void BeginAccept()
        {
            // The accept completion runs as a task on the listener's queue, not on the I/O
            // callback thread. Prop1 holds the IAsyncResult of the accept.
            var endAcceptTask = new Task<IAsyncResult>
            (
                TaskQueue,

                delegate(Task<IAsyncResult> task)
                {
                    if (_socket != null)
                    {
                        Socket serverSocket = task.Prop1?.AsyncState as Socket;

                        // Ignores completions from a socket other than the current one, for
                        // example a socket closed by Shutdown or replaced by a later Startup.
                        if (serverSocket == null || serverSocket != _socket)
                        {
                            return;
                        }

                        Socket socket = null;

                        this.State = ConnectionState.Connecting;

                        try
                        {
                            // A failed accept is only logged; control still falls through and
                            // starts the next accept.
                            socket = _socket.EndAccept(task.Prop1);
                        }
                        catch (SocketException ex)
                        {
                            if (Logger.ShouldLog(Category.Runtime, TraceEventType.Verbose, "Transport"))
                            {
                                Logger.Write("TcpipListener::BeginAccept(): " + ex, Category.Runtime, TraceEventType.Verbose, "Transport");
                            }
                        }

                        if (socket != null)
                        {
                            if (Logger.ShouldLog(Category.Runtime, TraceEventType.Verbose, "Transport"))
                            {
                                Logger.Write("TcpipListener::BeginAccept(): " + socket.RemoteEndPoint, Category.Runtime, TraceEventType.Verbose, "Transport");
                            }

                            // Each accepted connection gets its own task queue named after the
                            // socket, and that queue processes the new transport.
                            TcpipTransport transport = new TcpipTransport(TaskManager.CreateQueue(socket.ToString()), socket, _diagnostics, _sslStreamConfigurationFactory);

                            OnAccepted(transport);
                        }

                        // Starts the next accept at once. If that throws, the retry timer runs
                        // Listening again, which skips Bind because the socket is already bound.
                        try
                        {
                            // Wait for next request
                            BeginAccept();
                        }
                        catch (SocketException ex)
                        {
                            if (Logger.ShouldLog(Category.Runtime, TraceEventType.Verbose, "Transport"))
                            {
                                Logger.Write("TcpipListener::BeginAccept(): " + ex, Category.Runtime, TraceEventType.Verbose, "Transport");
                            }

                            _listenTimerTask.Start(TcpipTransportSettings.Default.ListenerRetryTime);
                        }
                    }
                }
            );

            // The task's Enqueue is the AsyncCallback, and the listening socket is passed as
            // AsyncState so the completion can tell which socket it belongs to.
            _socket.BeginAccept(endAcceptTask.Enqueue, _socket);

            this.State = ConnectionState.Listening;
        }

        private void Listening(Task listeningTask)
        {
            try
            {
                if (_socket != null)
                {
                    // If Bind throws, IsBound stays false and the next timer tick tries again.
                    if (!_socket.IsBound)
                    {
                        _socket.Bind(_endPoint);
                    }

                    if (_socket.IsBound)
                    {
                        _socket.Listen(TcpipTransportSettings.Default.PendingConnectionCount);

                        // Starts accepting, then stops the retry timer. If BeginAccept throws, the
                        // timer keeps running and the whole step is repeated.
                        BeginAccept();

                        ((TimerTask)listeningTask).Stop();
                    }
                }
            }
            catch (SocketException ex)
            {
                if (Logger.ShouldLog(Category.Runtime, TraceEventType.Verbose, "Transport"))
                {
                    Logger.Write("TcpipListener::Listening(): " + ex, Category.Runtime, TraceEventType.Verbose, "Transport");
                }
            }
        }
    }
}
