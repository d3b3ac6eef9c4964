/*
 * Client side of the Tran session proxy; it starts with handle -1 and tracks the connected state
 * of each sub-session by name. Attach hooks the connect, failed-connect and disconnect events,
 * plus the sub-session events when the session is a RedundantSessionHost, and Detach removes the
 * same handlers. Sub-session events queue tasks on TaskQueue that write the status map.
 * ServiceIsConnected reads the map with a key built from a server and a cluster string. Enabled
 * starts or stops the underlying session when its value changes.
 */
using System.Collections.Generic;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.PlatformTran
{
    public unsafe partial class PlatformSessionProxyClient : PlatformSessionProxy
    {
        // Attributes
        private bool _enabled;
        /// <summary>
        /// Keyed by sub-session name; only UpdateConnectionStatus writes entries and only
        /// ServiceIsConnected reads them.
        /// </summary>
        private readonly Dictionary<string, bool> _connectionStatus;

        public PlatformSessionProxyClient(ISession session, ITaskQueue taskQueue)
            : base(session, taskQueue, -1)
        {
            this._connectedFunc = null;
            this._disconnectedFunc = null;
            this._connectionStatus = new Dictionary<string, bool>(new Dictionary<string, bool>());
        }

        #region Component control
        public override void Attach()
        {
            this.Connected += new SessionClientEventHandler(this.HandleConnectedEvent);
            // A failed connect goes to the same handler as a disconnect.
            this.ConnectFailed += new SessionClientEventHandler(this.HandleDisconnectedEvent);
            this.Disconnected += new SessionClientEventHandler(this.HandleDisconnectedEvent);
            if (this.Session != null)
            {
                // Sub-session events exist only when the session is a RedundantSessionHost; for
                // any other session the status map stays empty and ServiceIsConnected returns
                // false.
                RedundantSessionHost host = this.Session as RedundantSessionHost;
                if (host != null)
                {
                    host.SubSessionConnected += new SessionEventHandler(this.RemoteSessionConnected);
                    host.SubSessionDisconnected += new SessionEventHandler(this.RemoteSessionDisconnected);
                }
            }
            base.Attach();
        }

        public override void Detach()
        {
            this.Connected -= new SessionClientEventHandler(this.HandleConnectedEvent);
            this.ConnectFailed -= new SessionClientEventHandler(this.HandleDisconnectedEvent);
            this.Disconnected -= new SessionClientEventHandler(this.HandleDisconnectedEvent);
            if (this.Session != null)
            {
                RedundantSessionHost host = this.Session as RedundantSessionHost;
                if (host != null)
                {
                    host.SubSessionConnected -= new SessionEventHandler(this.RemoteSessionConnected);
                    host.SubSessionDisconnected -= new SessionEventHandler(this.RemoteSessionDisconnected);
                }
            }
            base.Detach();
        }
        #endregion

        public void SetTranHandle(short hTran)
        {
            this._hTran = hTran;
        }

        /// <summary>
        /// Setting the current value does nothing; a change enqueues Session.Start or Session.Stop
        /// and returns without waiting for it.
        /// </summary>
        public bool Enabled { 
            get { return _enabled; }
            set
            {
                if (value == _enabled) return;
                _enabled = value;
                if (value)
                {
                    Session.Start().Enqueue();
                }
                else
                {
                    Session.Stop().Enqueue();
                }
            }
        }

        public bool ServiceIsConnected(sbyte* cluster, sbyte* server)
        {
            bool retVal;
            // The key is the server followed by the cluster with no separator, each read as a
            // null-terminated string. Example: server "A" and cluster "B" look up "AB", which must
            // match a sub-session name exactly. An unknown key gives false.
            string key = new string(server) + new string(cluster);
            if (!_connectionStatus.TryGetValue(key, out retVal))
            {
                retVal = false;
            }

            return retVal;
        }

        private void RemoteSessionConnected(ISession session)
        {
            // The update is queued as a task on TaskQueue rather than applied here, so writes to
            // the map happen inside tasks on that queue.
            new Task<bool, string>(true, session.Name, this.TaskQueue, this.UpdateConnectionStatus).Enqueue();
        }

        private void RemoteSessionDisconnected(ISession session)
        {
            new Task<bool, string>(false, session.Name, this.TaskQueue, this.UpdateConnectionStatus).Enqueue();
        }

        private void UpdateConnectionStatus(Task<bool, string> updateStatusTask)
        {
            // The indexer adds a new entry or overwrites an existing one, so repeated events for
            // one name keep only the latest state.
            _connectionStatus[updateStatusTask.Prop2] = updateStatusTask.Prop1;
        }
    }
}
