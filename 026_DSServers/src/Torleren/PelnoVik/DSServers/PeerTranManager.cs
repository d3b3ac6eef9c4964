/*
 * Looks up peer transport sessions by server name and releases its resources through the standard
 * dispose pattern.
 */
namespace Torleren.PelnoVik.DSServers
{
    using Torleren.PelnoVik.Kernel;
    using Torleren.Platform.Transport;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public partial class PeerTranManager : IDisposable
    {
        [NonSerialized]
        private IDictionary<short, ISession> _peerTrans;
        /// <summary>
        /// Peer sessions keyed by server name; GetPeerSession reads from this map and never writes
        /// to it.
        /// </summary>
        [NonSerialized]
        private IDictionary<string, ISession> _IOServerToPeerSession;
        [NonSerialized]
        private short _clusterHandle;
        [NonSerialized]
        private unsafe sbyte* _clusterName;

        /// <summary>
        /// Returns the session mapped to peerServerName, or null when the name is absent; no entry
        /// is ever added here.
        /// </summary>
        public unsafe ISession GetPeerSession(string peerServerName)
        {
            if (this._IOServerToPeerSession.ContainsKey(peerServerName))
            {
                ISession local = this._IOServerToPeerSession[peerServerName];
                GC.KeepAlive(this);
                return local;
            }
            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// Only the disposing path calls ReleaseResources; a call with false does nothing.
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
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
