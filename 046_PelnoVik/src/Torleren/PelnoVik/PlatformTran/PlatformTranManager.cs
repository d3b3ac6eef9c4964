/*
 * Manages the server-side Tran sessions of one server. Startup and Shutdown return tasks bound to
 * private handlers on _taskQueue. The Shutdown handler unhooks SessionAdded, stops listening, and
 * completes its own task only after every session proxy has been closed. Each added session gets a
 * PlatformSessionProxyServer whose Connected and Disconnected events call OpenSessionProxy and
 * CloseSessionProxy.
 */
using System;
using System.Collections.Generic;

using Torleren.Platform.Logging;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;
using Torleren.Platform.Net.Message;
using Torleren.PelnoVik.User;
using Torleren.PelnoVik.PlatformMessages;

namespace Torleren.PelnoVik.PlatformTran
{
    public unsafe partial class PlatformTranManager
    {
        // Attributes
        internal readonly short _hCluster;
        internal readonly IServer _server;
        private IList<PlatformSessionProxyServer> _sessionProxies;
        internal readonly ITaskQueue _taskQueue;
        /// <summary>
        /// Holds the Shutdown task while StopListening runs; ShutdownSessionProxies completes it
        /// and clears the field.
        /// </summary>
        private Torleren.Platform.Tasks.Task _shutdownTask;
        internal readonly void* _serviceInst;
        internal readonly Type _userType;

        // Operations

        void Startup(Torleren.Platform.Tasks.Task task)
        {
            // Listening is enqueued and not awaited, so the Startup task can finish before the
            // server is listening.
            _server.StartListening().Enqueue();
        }

        public ITask Startup()
        {
            return new Torleren.Platform.Tasks.Task(_taskQueue, Startup);
        }


        private void Shutdown(Torleren.Platform.Tasks.Task task)
        {
            _server.SessionAdded -= new SessionEventHandler(HandleSessionAddedEvent);

            // Manual completion keeps the Shutdown task open after this handler returns, until
            // ShutdownSessionProxies calls Complete.
            task.CompleteManually = true;
            this._shutdownTask = task;
            ITask stopTask = _server.StopListening();
            stopTask.Completed.Register(this._taskQueue, this.ShutdownSessionProxies);
            stopTask.Enqueue();
        }

        public ITask Shutdown()
        {
            return new Torleren.Platform.Tasks.Task(this._taskQueue, Shutdown);
        }

        private void ShutdownSessionProxies(ITask task)
        {
            // Walks from the end, so proxies removed from the list during CloseSessionProxy do not
            // shift the ones still to be visited; the assertion below expects the list to be empty
            // afterwards.
            for (int index = this._sessionProxies.Count - 1; index >= 0; --index)
            {
                this.CloseSessionProxy(this._sessionProxies[index]);
            }
            this._shutdownTask.Complete();
            this._shutdownTask = null;

            System.Diagnostics.Debug.Assert(_sessionProxies.Count == 0, _sessionProxies.Count + " session proxies have not been released.");

        }
        #region Private Methods
        private void HandleSessionAddedEvent(ISession sender)
        {
            // Each new session gets its own proxy, and its connect and disconnect events are
            // hooked before Attach.
            PlatformSessionProxyServer sessionProxy = new PlatformSessionProxyServer(sender, this, this._userType, this._highWaterMarkFn, _lowWaterMarkFn);
            sessionProxy.Connected += new SessionClientEventHandler(HandleSessionProxyConnectedEvent);
            sessionProxy.Disconnected += new SessionClientEventHandler(HandleSessionProxyDisconnectedEvent);
            sessionProxy.Attach();
        }

        private void HandleSessionProxyConnectedEvent(SessionProxy sessionProxy)
        {
            PlatformSessionProxyServer proxy = (PlatformSessionProxyServer)sessionProxy;
            this.OpenSessionProxy(proxy);
        }

        private void HandleSessionProxyDisconnectedEvent(SessionProxy sessionProxy)
        {
            PlatformSessionProxyServer proxy = (PlatformSessionProxyServer)sessionProxy;
            // Unsubscribes before closing, so a disconnected proxy raises no further events into
            // the manager.
            proxy.Connected -= new SessionClientEventHandler(HandleSessionProxyConnectedEvent);
            proxy.Disconnected -= new SessionClientEventHandler(HandleSessionProxyDisconnectedEvent);
            this.CloseSessionProxy(proxy);
        }
        #endregion

    }
}
