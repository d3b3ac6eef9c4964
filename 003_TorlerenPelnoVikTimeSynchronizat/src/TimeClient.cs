using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torleren.Platform.Net.Session;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// Asks one time source for its local time over the time protocol. Connect, RequestRemoteTime and
    /// Disconnect return tasks that run on the client's queue.
    /// </summary>
    public class TimeClient : IDisposable
    {
        private const int REPLY_TIMEOUT_MS = 5000;

        private readonly ITaskQueue _taskQueue;
        private readonly string _timeSourceHostName;
        private readonly int _port;
        private readonly IPAddress _address;
        private readonly Timer _replyTimer;
        private TcpSession _session;
        private Task<Nullable<SystemTime>> _pendingRequest;

        /// <summary>
        /// The client is initialized when the time source's name resolves to an address.
        /// </summary>
        public TimeClient(ITaskManager taskManager, ITaskQueue taskQueue, string timeSourceHostName, int port)
        {
            _taskQueue = taskQueue;
            _timeSourceHostName = timeSourceHostName;
            _port = port;
            _replyTimer = new Timer(delegate { CompleteRequest(null); });

            try
            {
                _address = Dns.GetHostAddresses(timeSourceHostName)
                    .OrderBy(address => address.AddressFamily != AddressFamily.InterNetwork).FirstOrDefault();
            }
            catch (SocketException)
            {
            }
        }

        public bool Initialized
        {
            get { return _address != null; }
        }

        public string TimeSourceHostName
        {
            get { return _timeSourceHostName; }
        }

        /// <summary>
        /// Once set, the client opens no connection and sends no request.
        /// </summary>
        public bool StopRequested { get; set; }

        public bool Connected
        {
            get { return _session != null && _session.State == SessionStates.Connected; }
        }

        /// <summary>
        /// Connects to the time source; afterwards Connected tells whether it succeeded.
        /// </summary>
        public ITask Connect()
        {
            return new Task(_taskQueue,
                delegate(Task thisTask)
                {
                    if (Connected || StopRequested)
                    {
                        return;
                    }

                    var session = new TcpSession(_address, _port, _timeSourceHostName);
                    session.ReceivedEventHandler += SessionReceived;
                    session.DisconnectedEventHandler += SessionDisconnected;
                    try
                    {
                        session.Connect();
                    }
                    catch (SocketException)
                    {
                        return;
                    }

                    _session = session;
                    session.Receive();
                });
        }

        /// <summary>
        /// Asks for the time source's local time. The task completes with the time in Prop1, or with
        /// null when the request cannot be sent, the connection drops or no reply comes in time.
        /// </summary>
        public Task<Nullable<SystemTime>> RequestRemoteTime()
        {
            var requestTask = new Task<Nullable<SystemTime>>(_taskQueue,
                delegate(Task<Nullable<SystemTime>> thisTask)
                {
                    thisTask.Prop1 = null;
                    _pendingRequest = thisTask;
                    _replyTimer.Change(REPLY_TIMEOUT_MS, Timeout.Infinite);

                    if (StopRequested || !Connected || !_session.Send(new RemoteTimeRequestMessage()))
                    {
                        CompleteRequest(null);
                    }
                });

            requestTask.CompleteManually = true;
            return requestTask;
        }

        public ITask Disconnect()
        {
            return new Task(_taskQueue,
                delegate(Task thisTask)
                {
                    if (_session != null)
                    {
                        _session.Disconnect();
                    }
                });
        }

        public void Dispose()
        {
            if (_session != null)
            {
                _session.Disconnect();
            }

            _replyTimer.Dispose();
        }

        private void SessionReceived(object sender, SessionEventArgs e)
        {
            var reply = e.Message as RemoteTimeReplyMessage;
            if (reply != null)
            {
                CompleteRequest(reply.Time);
            }
        }

        private void SessionDisconnected(object sender, SessionEventArgs e)
        {
            CompleteRequest(null);
        }

        private void CompleteRequest(Nullable<SystemTime> time)
        {
            Task<Nullable<SystemTime>> request = Interlocked.Exchange(ref _pendingRequest, null);
            if (request != null)
            {
                _replyTimer.Change(Timeout.Infinite, Timeout.Infinite);
                request.Prop1 = time;
                request.Complete();
            }
        }
    }
}
