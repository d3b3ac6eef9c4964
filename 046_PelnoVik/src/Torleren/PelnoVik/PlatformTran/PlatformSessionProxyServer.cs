/*
 * Server side of the Tran session proxy. Attach calls base.Attach first and then adds handlers for
 * AddUserMessage and RemoveUserMessage. Detach removes those two handlers before base.Detach.
 * Shutdown takes the proxy out of its PlatformTranManager and then enqueues a stop of the session.
 */
using System.Runtime.InteropServices;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;
using Torleren.Platform.Net.Message;
using Torleren.PelnoVik.PlatformMessages;

namespace Torleren.PelnoVik.PlatformTran
{
    public unsafe partial class PlatformSessionProxyServer : PlatformSessionProxy
    {
        #region Variables
        private readonly PlatformTranManager _platformTranManager;
        
        /// <summary>
        /// Stored as given through SessionInst; nothing in this class allocates or frees the
        /// handle.
        /// </summary>
        private GCHandle _sessionInst;
        #endregion
        public override void Attach()
        {
            base.Attach();
            base.RegisterReceivedUserMessageHandler(typeof(AddUserMessage), new ReceivedUserMessageHandler(HandleUserAddedMessage));
            base.RegisterReceivedUserMessageHandler(typeof(RemoveUserMessage), new ReceivedUserMessageHandler(HandleUserRemovedMessage));
        }

        public override void Detach()
        {
            base.UnregisterReceivedUserMessageHandler(typeof(AddUserMessage));
            base.UnregisterReceivedUserMessageHandler(typeof(RemoveUserMessage));
            base.Detach();
        }

        #region services

        internal GCHandle SessionInst
        {
            get { return _sessionInst; }
            set { _sessionInst = value; }
        }

        /// <summary>
        /// The proxy leaves the manager's list before the session stop is enqueued, and the stop is
        /// not awaited.
        /// </summary>
        internal void Shutdown()
        {
            this._platformTranManager.RemoveSessionProxy(this);
            this.Session.Stop().Enqueue();
        }
        #endregion
    }
}
