/*
 * Gives a user session proxy a short Tran handle and sends Tran payloads as
 * TranEncapsulationMessage objects. Both send overloads copy the caller's unmanaged bytes into the
 * message and send only while the session is Connected. Attach registers one user-message handler
 * for incoming Tran messages plus the water-mark handlers before calling base.Attach, and Detach
 * removes them before base.Detach. Incoming messages reach HandleTranMessage, which forwards them
 * with a null user only when a receive function is set.
 */
using System;
using System.Runtime.InteropServices;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;
using Torleren.PelnoVik.PlatformMessages;

namespace Torleren.PelnoVik.PlatformTran
{
    public unsafe partial class PlatformSessionProxy : UserSessionProxy
    {
        /// <summary>
        /// The Tran handle; the client subclass starts it at -1 and can change it through
        /// SetTranHandle or the internal setter.
        /// </summary>
        protected short _hTran;
        public short Tran
        {
            get { return _hTran; }
            internal set { _hTran = value; }
        }

        public PlatformSessionProxy(ISession session, ITaskQueue taskQueue, short hTran)
            : base(session, taskQueue)
        {
            this._msgRecFunc = null;
            this._highWaterMarkFn = null;
            this._lowWaterMarkFn = null;
            _hTran = hTran;
        }

        /// <summary>
        /// Returns 1 once the message is handed to Send for the given user, and 0 without sending
        /// when the session is not Connected. The bytes are copied into a managed array first, so
        /// the caller can reuse its buffer after the call.
        /// </summary>
        public byte SendTranMessage(short type, void* data, int length, IUser user)
        {
            if (this.State != ConnectionState.Connected)
            {
                return 0;
            }
            this.Send(this.BuildSendTranMessage(type, data, length), user);
            return 1;
        }

        public byte SendTranMessage(short type, void* data, int length)
        {
            if (this.State != ConnectionState.Connected)
            {
                return 0;
            }
            this.Send(this.BuildSendTranMessage(type, data, length));
            return 1;
        }

        #region State

        /// <summary>
        /// Compares enum values, so any level at or above Authenticated counts.
        /// </summary>
        public bool Authenticated()
        {
            return AuthenticationLevel >= SessionAuthenticationLevel.Authenticated;
        }

        #endregion

        #region Registration
        /// <summary>
        /// The session hands each Tran message on with the user it was sent for (null without
        /// one), so one registration reaches HandleTranMessage; water-mark events feed flow control.
        /// </summary>
        public override void Attach()
        {
            ((SessionProxy)this).RegisterReceivedUserMessageHandler(typeof(TranEncapsulationMessage), new ReceivedUserMessageHandler(this.HandleTranMessage));
            this.HighWaterMark += new SessionClientEventHandler(this.HandleHighWaterMarkReachedEvent);
            this.LowWaterMark += new SessionClientEventHandler(this.HandleLowWaterMarkReachedEvent);
            base.Attach();
        }

        /// <summary>
        /// A new delegate over the same method removes the earlier subscription, because delegate
        /// equality compares the target and the method.
        /// </summary>
        public override void Detach()
        {
            this.HighWaterMark -= new SessionClientEventHandler(this.HandleHighWaterMarkReachedEvent);
            this.LowWaterMark -= new SessionClientEventHandler(this.HandleLowWaterMarkReachedEvent);
            this.UnregisterReceivedMessageHandler(typeof(TranEncapsulationMessage));
            this.UnregisterReceivedUserMessageHandler(typeof(TranEncapsulationMessage));
            base.Detach();
        }
        #endregion

        #region Message handling methods
        /// <summary>
        /// Messages are dropped when no receive function is set; otherwise the overload that takes
        /// a user is called with null.
        /// </summary>
        protected virtual void HandleTranMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            if (_msgRecFunc != null)
            {
                this.HandleTranMessage(sender, message, originatingTask, (IUser)null);
            }
        }
        #endregion

        /// <summary>
        /// Example: length 4 copies four bytes from data into a new four-byte array. A length of 0
        /// or less leaves Data null and never reads data, although Length still records the value
        /// given.
        /// </summary>
        private IMessage BuildSendTranMessage(short type, void* data, int length)
        {
            TranEncapsulationMessage tranMessage = new TranEncapsulationMessage();
            tranMessage.Type = type;
            if (length > 0)
            {
                tranMessage.Data = new byte[length];
                IntPtr dataPtr = new IntPtr(data);
                Marshal.Copy(dataPtr, tranMessage.Data, 0, length);
            }
            else
            {
                tranMessage.Data = null;
            }
            tranMessage.Length = length;
            return tranMessage;
        }
    }
}
