/*
 * Keeps a static, case-insensitive registry of in-process listeners by name, so that NullSession
 * clients can find them. Starting a listener registers it and wakes any clients that registered
 * earlier under the same name by queuing their NotifyServerIsReady tasks; stopping the listener
 * unregisters it. Server sessions join and leave through AddSession and RemoveSession, which run
 * OnSessionAdded and OnSessionRemoved as tasks on the listener's own queue.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Logging;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport.Interfaces;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// An in-process listener that accepts incoming Null sessions.
    /// </summary>
    public class NullSessionListener : SessionListener
    {
        public NullSessionListener(string name, ITaskQueue taskQueue, ITaskManager taskManager)
            : base(name, taskQueue, taskManager)
        {
            var str = new System.Text.StringBuilder("NullSessionListener::NullSessionListener(");
            str.AppendFormat("name={0}), hash={1}", name, this.GetHashCode());
            Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");
        }

        /// <summary>
        /// This text is used in this class's log lines and gives the name, State and hash code.
        /// </summary>
        public override string ToString()
        {
            var str = new System.Text.StringBuilder("Server: ");
            str.AppendFormat("{0} ({1}) hash={2}", Name, State, this.GetHashCode());
            return str.ToString();
        }

        protected override ITask BeginStart(Task startTask)
        {
            lock (_listeners)
            {
                // Dictionary.Add throws ArgumentException if a listener with the same name,
                // ignoring case, is already registered. Registration happens before waiting
                // clients are notified, so their TryConnect calls can find this listener.
                _listeners.Add(this.Name, this);
            }

            var buffer = new System.Text.StringBuilder("NullSessionListener::BeginStart(): ");
            buffer.AppendFormat("this='{0}'.", this);
            // bufLen marks the end of the prefix, and each later log line cuts the buffer back to
            // it before appending its own text.
            var bufLen = buffer.Length;

            buffer.AppendFormat(" Added listener '{0}'.", Name);
            Logger.Write(buffer.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

            // The loop works on a copy, so clients that start or stop during it do not change the
            // list being iterated.
            List<NullSession> clientsWaiting = NullSession.GetClients(this.Name);
            if (clientsWaiting != null)
            {
                buffer.Remove(bufLen, buffer.Length - bufLen);

                buffer.AppendFormat(" Client List has {0} clients waiting.", clientsWaiting.Count);
                Logger.Write(buffer.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

                foreach (var list in clientsWaiting)
                {
                    // Each task runs on that client's own queue and reconnects only if the client
                    // is still connecting.
                    list.NotifyServerIsReady().Enqueue();

                    buffer.Remove(bufLen, buffer.Length - bufLen);

                    buffer.AppendFormat(" Connected with client '{0}'.", list);
                    Logger.Write(buffer.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");	
                }
            }
            else
            {
                buffer.AppendFormat(" No Clients waiting.");
                Logger.Write(buffer.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");
            }

            return base.BeginStart(startTask);
        }

        protected override ITask BeginStop(Task stopTask)
        {
            lock (_listeners)
            {
                // This removes whatever listener is registered under the name and does nothing if
                // none is. Clients that start afterwards will not find a listener until one
                // registers again.
                _listeners.Remove(this.Name);
            }

            var str = new System.Text.StringBuilder("NullSessionListener::BeginStop(): ");
            str.AppendFormat("this={0}. Removed listener '{1}'.", this, Name);
            Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

            return base.BeginStop(stopTask);
        }

        protected override void AddTransportListener(Task<ITransportListener> addTask)
        {
            // A transport listener cannot be attached to this listener.
            throw new InvalidOperationException("Null session doesn't have a transport");
        }


        //========================================================
        // Internal module methods
        //========================================================
        internal static NullSessionListener GetListener(string name)
        {
            // Look up server within the registry and make sure it is active
            NullSessionListener listener = null;
            lock (_listeners) // Critical Section: _listeners
            {
                // Returns null when nothing is registered under the name; the lookup ignores case.
                _listeners.TryGetValue(name, out listener);
            }

            return listener;
        }

        internal ITask AddSession(ISession serverSession)
        {
            // The task is returned without being enqueued. NullSession.OnConnected registers a
            // completion callback and enqueues it, and OnSessionAdded then runs on this listener's
            // queue.
            return new Task<ISession>(serverSession, TaskQueue, (task) =>
                {
                    var str = new System.Text.StringBuilder("NullSessionListener::AddSession");
                    str.AppendFormat("(serverSession={0}), this={1}, name={2}.", serverSession, this, Name);
                    Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");
                   
                    OnSessionAdded(task.Prop1);
                }
            );
        }

        internal void RemoveSession(ISession serverSession)
        {
            var str = new System.Text.StringBuilder("NullSessionListener::RemoveSession");
            str.AppendFormat("(serverSession={0}), this={1}, name={2}.", serverSession, this, Name);
            Logger.Write(str.ToString(), 0, System.Diagnostics.TraceEventType.Information, "Transport");

            // Unlike AddSession, this task is enqueued at once, and no caller waits for it to
            // complete.
            new Task<ISession>(serverSession, TaskQueue, (task) =>
                {
                    OnSessionRemoved(task.Prop1);
                }
            ).Enqueue();
        }

        //========================================================
        // Private variables
        //========================================================
        private static IDictionary<string, NullSessionListener> _listeners = new Dictionary<string, NullSessionListener>(StringComparer.CurrentCultureIgnoreCase);
    }
}
