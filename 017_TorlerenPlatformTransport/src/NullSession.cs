/*
 * Pairs sessions inside one process without any transport: a client session registers itself by
 * name in a static registry and, once a listener of the same name is registered, builds a
 * server-side NullSession and links the two as peers. The connection is a handshake: TryConnect
 * calls the new server's OnConnected, the server adds itself to the listener through a queued
 * task, and that task's completion calls the client's OnConnected, so each session ends up holding
 * the other in _peer. Sending hands the message straight to the peer's OnReceived. Stopping
 * notifies the peer and, for clients, removes the registry entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torleren.Platform.Logging;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport.Interfaces;
using Session = Torleren.Platform.Transport.Session;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// The Null Session guarantees that a single message is delivered in order
    /// across the session via the Queue.
    /// </summary>   
    public class NullSession : Session
    {
        /// <summary>
        /// The diagnostics service is kept so that CreateServerSession can pass it on to the server
        /// sessions this client creates.
        /// </summary>
        public NullSession(string name, bool server, ITaskQueue taskQueue, MessageVersion messageVersion, IDiagnosticService diagnostics)
            : base(name, server, taskQueue, messageVersion, null, diagnostics)
        {
            var str = new StringBuilder("NullSession::NullSession(");
            str.AppendFormat("isServer={0}, name={1}), hash={2}", server.ToString(), name, this.GetHashCode());
            Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

            this.diagnostics = diagnostics;
        }

        /// <summary>
        /// This in-process link has no security layer, so the description is null.
        /// </summary>
        public override string SecurityDescription
        {
            get { return null; }
        }

        //========================================================
        // Start/Stop methods
        //========================================================

        /// <summary>
        /// Start the Null session - either a server or a client
        /// <para>
        /// - The session registers itself in the client registry under its name
        /// - It then attempts to connect with a listener of the same name
        /// </para>
        /// </summary>
        /// <param name="startTask">The start task</param>
        /// <param name="delayStart">Flag to delay start</param>
        protected override void BeginStart(Task startTask, bool delayStart)
        {
            base.BeginStart(startTask, delayStart);

            var str = new StringBuilder("NullSession::BeginStart(): ");
            str.AppendFormat("this={0}, delayStart={1}.", this, delayStart.ToString());

            // Every started client session is appended under its name; duplicates of
            // one name share a list, keyed case-insensitively under the current culture.
            List<NullSession> clients = null;
            // Only client sessions are registered, so that a listener which starts later can find
            // the clients waiting for it through GetClients.
            if (!this.IsServer)
            lock (_clients)
            { 
                // The first client under a name creates the list, and later ones join it. For
                // example, clients named "Orders" and "orders" share one list of two, because the
                // dictionary ignores case under the current culture.
                if (!_clients.TryGetValue(this.Name, out clients)) 
                {
                    clients = new List<NullSession>(); 
                    _clients.Add(this.Name, clients);
                }
                clients.Add(this); 
                str.AppendFormat(" List.hash={0}, List.count={1}.", clients.GetHashCode(), clients.Count);
            }

            Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

            // The client connects at once if the listener already exists. Otherwise it waits until
            // NullSessionListener.BeginStart enqueues NotifyServerIsReady for it.
            if (!this.IsServer) this.TryConnect();
        }

        protected override void DoSend(IMessage message, bool delaySendAllowed)
        {
            // A message sent before the handshake completes, or after a disconnect, is dropped
            // with a warning and is not queued.
            if (State == ConnectionState.Connected)
            {
                if (_peer != null)
                {
                    this.Send(_peer, message);
                }
                else
                {
                    Logger.Write("NullSession::Send() from " + this?.ToString() + ": failed, no peer found", 0, System.Diagnostics.TraceEventType.Warning, "Transport");
                }
            }
            else
            {
                Logger.Write("NullSession::Send() from " + this?.ToString() + ": not connected", 0, System.Diagnostics.TraceEventType.Warning, "Transport");
            }
            return;
        }

        protected override void BeginStop(Task stopTask)
        {
            base.BeginStop(stopTask);

            var buffer = new StringBuilder("NullSession::BeginStop(): ");
            buffer.AppendFormat("this={0}.", this);
            Logger.Write(buffer.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

            // The peer is told first, so that it clears its _peer and, if it is a server, removes
            // itself from its listener.
            if (_peer != null) _peer.OnDisconnected(this);

            if (!this.IsServer)
            {
                List<NullSession> clients = null;
                lock (_clients) 
                { 
                    _clients.TryGetValue(Name, out clients);
                    if (clients != null)
                    {
                        bool reError = false;
                        // listError holds the result of List.Remove and is true when this session
                        // was in the list. reError is true when the name's key was removed. An
                        // emptied list is dropped, so GetClients returns null rather than an empty
                        // list.
                        bool listError = clients.Remove(this);
                        if (clients.Count <= 0)
                        {
                            reError = _clients.Remove(Name);
                        }

                        if (listError)
                        {
                            buffer.AppendFormat(" Found and removed ourselves from _clients for '{0}'. List.hash={1}, List.count={2}.",
                                Name, clients.GetHashCode(), clients.Count
                                );
                        }
                        if (reError)
                            buffer.AppendFormat(" Removed '{0}' from _clients.", Name);
                    }
                }

                Logger.Write(buffer.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");
            }

            // The stop is finished within this call, with no further task queued before EndStop.
            EndStop(stopTask);
        }

        protected override void AddTransport(Task<ITransport, bool> addTransportTask)
        {
            // Transports cannot be attached to this session, because every message goes through
            // the peer reference.
            throw new InvalidOperationException("A transport object cannot be added to a Null session");
        }

        /// <summary>
        /// The task is returned without being enqueued, so the caller must call Enqueue. It then
        /// runs on this session's TaskQueue and may retry the connection.
        /// </summary>
        public ITask NotifyServerIsReady()
        {
            return new Task(TaskQueue, NotifyServerIsReady);
        }

        //========================================================
        // Properties 
        //======================================================== 
        protected NullSession PeerSession { get { return _peer; } }


        //========================================================
        // Internal module methods
        //========================================================
        internal static List<NullSession> GetClients(string name)
        {
            // Look up the clients registered under the name and return a copy
            List<NullSession> clientsWaiting = null;
            // Returns null when no client is registered under the name. Otherwise it returns a
            // copy, so the caller can iterate while clients start or stop and change the shared
            // list.
            List<NullSession> list = null;

            lock (_clients) // Critical Section: _clients
            {
                _clients.TryGetValue(name, out clientsWaiting);
                if (clientsWaiting != null)
                {
                    list = new List<NullSession>(clientsWaiting);
                }
            } // End Critial Section: _clients

            return list;
        }


        //========================================================
        // Private methods
        //========================================================
        protected override void OnConnected(ISession sender, MessageVersion version)
        {
            var str = new StringBuilder("NullSession::OnConnected");
            str.AppendFormat("(sender='{0}', version='{1}'), this='{2}'.", sender, version, this);
            Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

            // Throws InvalidCastException if sender is not a NullSession. On the server side the
            // sender is the client; on the client side it is the server created in TryConnect.
            this._peer = (NullSession)sender;

            // Call server so it can fire OnReady event and notify 
            // listener it is ready
            base.OnConnected(sender, version);

            // Only the server continues the handshake. It registers with its listener and then
            // calls the client's OnConnected with itself, and on the client that call takes the
            // other branch and ends here.
            if (IsServer)
            {
                var listener = NullSessionListener.GetListener(Name);
                if (listener != null)
                {
                    var task = listener.AddSession(this);

                    // The client is told of the connection only after the listener task has
                    // completed, so by then the listener's OnSessionAdded has already run for this
                    // server.
                    task.Completed.Register
                    (
                        this.TaskQueue,
                        (t) =>
                        {
                            var peer = (NullSession)sender;
                            peer.OnConnected(this, this.MessageVersion);
                        },
                        true 
                    );

                    task.Enqueue();
                }
            }
        }

        protected override void OnDisconnected(ISession sender)
        {
            var str = new StringBuilder("NullSession::OnDisconnected");
            str.AppendFormat("(sender='{0}'), this='{1}'.", sender, this);
            Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

            base.OnDisconnected(this);

            // Clearing the peer ensures that later sends cannot reach the old session.
            this._peer = null;

            // A server also leaves its listener, and RemoveSession queues OnSessionRemoved on the
            // listener's queue.
            if (this.IsServer)
            {
                var listener = NullSessionListener.GetListener(this.Name);
                if (listener != null)
                {
                    listener.RemoveSession(this);
                }
            }
        }

        /// <summary>
        /// This method can be overridden to supply the server-side type. The server shares this
        /// client's TaskQueue, MessageVersion and diagnostics, and it takes the listener's name,
        /// which may differ in case from the client's name.
        /// </summary>
        protected virtual NullSession CreateServerSession(string name)
        {
            return new NullSession(name, true, TaskQueue, MessageVersion, diagnostics);
        }

        protected override SessionDiagnosticRecord GetSessionDiagnosticRecord()
        {
            var record = base.GetSessionDiagnosticRecord();
            // The type is set so that diagnostics report this as a Null session.
            record.Type = "Null";
            return record;
        }

        private void Send(NullSession peer, IMessage message)
        {
            // Add message to queue to ensure it is invoked on correct task queue
            var queue = new Queue<IMessage>();
            queue.Enqueue(message);
            // The peer receives the same message object, wrapped in a one-element queue.
            peer.OnReceived(queue);
        }

        private void NotifyServerIsReady(Task task)
        {
            // A retry happens only while the client is Connecting or in ConnectionRetry; in any
            // other state the notice is ignored.
            if (State == ConnectionState.ConnectionRetry || State == ConnectionState.Connecting)
            {
                TryConnect();
            }
        }

        private void TryConnect()
        {
            var str = new StringBuilder("NullSession::TryConnect():");

            // For example, a client named "Orders" finds a listener registered as "orders",
            // because the registry compares names ignoring case.
            NullSessionListener listener = NullSessionListener.GetListener(Name);
            str.AppendFormat(" this={0}.", this);

            if (listener != null)
            {
                var server = CreateServerSession(listener.Name);
                // This call starts the handshake. It completes later, when the listener's
                // AddSession task finishes and calls back into this session.
                server.OnConnected(this, MessageVersion);
                str.AppendFormat(" Connecting with Server='{0}'.", Name);
            }
            else
            {
                str.AppendFormat(" Server not found in _listeners. Server='{0}'.", Name);
            }
            Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");
        }

        //========================================================
        // Private variables
        //========================================================
        private static IDictionary<string, List<NullSession>> _clients = new Dictionary<string, List<NullSession>>(StringComparer.CurrentCultureIgnoreCase);
        private readonly IDiagnosticService diagnostics;
        private NullSession _peer;
    }
}
