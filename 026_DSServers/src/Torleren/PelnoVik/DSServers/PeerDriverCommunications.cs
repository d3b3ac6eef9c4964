/*
 * Links peer-driver messaging to transport sessions by keeping one SessionProxy per ISession,
 * either supplied by RegisterSessionProxy or created the first time something is sent to that
 * session. Every proxy placed in the map gets handlers for PeerDriverMessage, PeerValidation and
 * PeerValidationAck, plus its authentication, connect and disconnect events. Outgoing messages go
 * only through proxies that are both system-authenticated and connected. Three native callback
 * lists and a native status-callback map sit beside the managed map, and Dispose frees them
 * through ReleaseResources.
 */
namespace Torleren.PelnoVik.DSServers
{
    using Torleren.PelnoVik.PlatformMessages;
    using Torleren.Platform.Transport;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public partial class PeerDriverCommunications : IDisposable
    {
        /// <summary>
        /// Native map owned by this instance; ReleaseResources destroys it, deletes its memory and
        /// nulls the pointer.
        /// </summary>
        [NonSerialized]
        private unsafe NativeInterop.StdCallbackMap* m_proxyToStatusCallback;
        /// <summary>
        /// Keyed by the proxy's Session, so a session has at most one proxy; RegisterSessionProxy
        /// and AddProxyForSession add entries and UnregisterSessionProxy removes them.
        /// </summary>
        [NonSerialized]
        private Dictionary<ISession, SessionProxy> m_sessionToProxy;
        /// <summary>
        /// ReleaseResources frees this list and the two below in the same way and in this order.
        /// </summary>
        [NonSerialized]
        private unsafe NativeInterop.StdBlStorage* m_messageCallbacks;
        [NonSerialized]
        private unsafe NativeInterop.StdBlStorage* m_validationCallbacks;
        [NonSerialized]
        private unsafe NativeInterop.StdBlStorage* m_validationAckCallbacks;

        /// <summary>
        /// Frees each native block that is still set and nulls its field afterwards, so a second
        /// call finds nothing left to free. Each list is emptied with DestroyCallbackList before
        /// its storage is deleted.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            NativeInterop.StdCallbackMap* statusMap;
            NativeInterop.StdBlStorage* callbacks = this.m_messageCallbacks;
            if (callbacks != null)
            {
                NativeModule.DestroyCallbackList(callbacks);
                NativeModule.Delete((void*) callbacks, 16UL);
                this.m_messageCallbacks = null;
            }
            callbacks = this.m_validationCallbacks;
            if (callbacks != null)
            {
                NativeModule.DestroyCallbackList(callbacks);
                NativeModule.Delete((void*) callbacks, 16UL);
                this.m_validationCallbacks = null;
            }
            callbacks = this.m_validationAckCallbacks;
            if (callbacks != null)
            {
                NativeModule.DestroyCallbackList(callbacks);
                NativeModule.Delete((void*) callbacks, 16UL);
                this.m_validationAckCallbacks = null;
            }
            if ((statusMap = this.m_proxyToStatusCallback) != null)
            {
                // The same pointer is passed both as map base and as storage to the destroy call,
                // before the map's own memory is deleted.
                NativeModule.DestroyStatusCallbackMap((NativeInterop.StdMapBase*) statusMap, (NativeInterop.StdDbStorage*) statusMap);
                NativeModule.Delete((void*) statusMap, 16UL);
                this.m_proxyToStatusCallback = null;
            }
            // Keeps this instance reachable until the native frees above have finished.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// A session already in the map is skipped, so registering twice adds no duplicate
        /// handlers. Unlike AddProxyForSession, this never calls Attach on the proxy.
        /// </summary>
        public void RegisterSessionProxy(SessionProxy sessionProxyInst)
        {
            if (!this.m_sessionToProxy.ContainsKey(sessionProxyInst.Session))
            {
                sessionProxyInst.RegisterReceivedMessageHandler(typeof(PeerDriverMessage), new ReceivedMessageHandler(this.HandlePeerMessage));
                sessionProxyInst.RegisterReceivedMessageHandler(typeof(PeerValidation), new ReceivedMessageHandler(this.HandlePeerValidation));
                sessionProxyInst.RegisterReceivedMessageHandler(typeof(PeerValidationAck), new ReceivedMessageHandler(this.HandlePeerValidationAck));
                sessionProxyInst.AuthenticationChanged += new SessionClientEventHandler(this.HandleSessionProxyAuthenticationChangedEvent);
                sessionProxyInst.Connected += new SessionClientEventHandler(this.HandleSessionProxyConnectedEvent);
                sessionProxyInst.Disconnected += new SessionClientEventHandler(this.HandleSessionProxyDisconnectedEvent);
                this.m_sessionToProxy.Add(sessionProxyInst.Session, sessionProxyInst);
            }
            GC.KeepAlive(this);
        }

        public void UnregisterSessionProxy(SessionProxy sessionProxyInst)
        {
            // Handlers are removed only when the session was in the map; if Remove returns false
            // nothing else happens. The -= with a new delegate works because delegates with the
            // same target and method compare equal.
            if (this.m_sessionToProxy.Remove(sessionProxyInst.Session))
            {
                sessionProxyInst.UnregisterReceivedMessageHandler(typeof(PeerDriverMessage));
                sessionProxyInst.UnregisterReceivedMessageHandler(typeof(PeerValidation));
                sessionProxyInst.UnregisterReceivedMessageHandler(typeof(PeerValidationAck));
                sessionProxyInst.AuthenticationChanged -= new SessionClientEventHandler(this.HandleSessionProxyAuthenticationChangedEvent);
                sessionProxyInst.Connected -= new SessionClientEventHandler(this.HandleSessionProxyConnectedEvent);
                sessionProxyInst.Disconnected -= new SessionClientEventHandler(this.HandleSessionProxyDisconnectedEvent);
            }
            GC.KeepAlive(this);
        }

        public unsafe void SendPeerMessage(ISession sessionInst, _LogicalUnitID* fromUnit, _LogicalUnitID* toUnit, byte[] msgData)
        {
            SessionProxy sessionProxy = null;
            // A session without a proxy gets one here, so callers need not register it first.
            if (!this.m_sessionToProxy.TryGetValue(sessionInst, out sessionProxy))
            {
                sessionProxy = this.AddProxyForSession(sessionInst);
            }
            // The message is sent only when the proxy is system-authenticated and connected;
            // otherwise it is dropped and this method reports nothing.
            if ((sessionProxy.AuthenticationLevel == SessionAuthenticationLevel.SystemAuthenticated) && (sessionProxy.State == ConnectionState.Connected))
            {
                sessionProxy.Send(this.BuildPeerMessage(fromUnit, toUnit, msgData));
            }
            GC.KeepAlive(this);
        }

        public unsafe void SendPeerValidation(ISession sessionInst, _LogicalUnitID* unit, NativeInterop.StdWideBuffer* driverName, NativeInterop.StdWideBuffer* IODeviceName)
        {
            SessionProxy sessionProxy = null;
            if (!this.m_sessionToProxy.TryGetValue(sessionInst, out sessionProxy))
            {
                sessionProxy = this.AddProxyForSession(sessionInst);
            }
            // Same gate as SendPeerMessage: a proxy that is not authenticated or not connected
            // gets no validation message.
            if ((sessionProxy.AuthenticationLevel == SessionAuthenticationLevel.SystemAuthenticated) && (sessionProxy.State == ConnectionState.Connected))
            {
                sessionProxy.Send(this.BuildValidationMessage(unit, driverName, IODeviceName));
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Creates a proxy on the IODataSource task queue, records it in the map, wires the same
        /// handlers and events as RegisterSessionProxy, and calls Attach only after all of them are
        /// in place. Dictionary.Add throws for a session already in the map; the send methods call
        /// this only after TryGetValue misses.
        /// </summary>
        private SessionProxy AddProxyForSession(ISession sessionInst)
        {
            SessionProxy item = new SessionProxy(sessionInst, IODataSource.IODSTaskQueue);
            this.m_sessionToProxy.Add(sessionInst, item);
            item.RegisterReceivedMessageHandler(typeof(PeerDriverMessage), new ReceivedMessageHandler(this.HandlePeerMessage));
            item.RegisterReceivedMessageHandler(typeof(PeerValidation), new ReceivedMessageHandler(this.HandlePeerValidation));
            item.RegisterReceivedMessageHandler(typeof(PeerValidationAck), new ReceivedMessageHandler(this.HandlePeerValidationAck));
            item.AuthenticationChanged += new SessionClientEventHandler(this.HandleSessionProxyAuthenticationChangedEvent);
            item.Connected += new SessionClientEventHandler(this.HandleSessionProxyConnectedEvent);
            item.Disconnected += new SessionClientEventHandler(this.HandleSessionProxyDisconnectedEvent);
            item.Attach();
            GC.KeepAlive(this);
            return item;
        }

        /// <summary>
        /// Native resources are released only on the disposing path; a call with false does
        /// nothing.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime not to call a finalizer for this instance once its resources are
            // already released.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
