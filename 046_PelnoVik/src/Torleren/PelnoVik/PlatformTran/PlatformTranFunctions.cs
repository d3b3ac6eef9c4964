using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Torleren.PelnoVik.PlatformMessages;
using Torleren.PelnoVik.User;

namespace Torleren.PelnoVik.PlatformTran
{
    /// <summary>
    /// The kernel's receive function: the tran, the message type and data, and the user the message
    /// was sent for (null name and info without one; info only for a Windows user).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void TranMessageFunction(short hTran, short type, byte* data, int length, sbyte* userName, USERINFO_VAR* winUserInfo);

    /// <summary>
    /// A kernel function told of an event of a tran (water marks, connect, disconnect, close).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TranEventFunction(short hTran);

    /// <summary>
    /// The kernel's function that opens a tran for a new session and returns its handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate short TranOpenFunction(void* serviceInst, short hCluster, void* sessionInst);

    public unsafe partial class PlatformSessionProxy
    {
        internal TranMessageFunction _msgRecFunc;
        internal TranEventFunction _highWaterMarkFn;
        internal TranEventFunction _lowWaterMarkFn;

        /// <summary>
        /// The server side: user messages are resolved through users of userType.
        /// </summary>
        protected PlatformSessionProxy(ISession session, ITaskQueue taskQueue, Type userType)
            : base(session, taskQueue, userType)
        {
            _hTran = -1;
        }

        public void SetTranCallbacks(IntPtr msgRecFunc, IntPtr highWaterMarkFn, IntPtr lowWaterMarkFn)
        {
            _msgRecFunc = NativeFunction.From<TranMessageFunction>(msgRecFunc);
            _highWaterMarkFn = NativeFunction.From<TranEventFunction>(highWaterMarkFn);
            _lowWaterMarkFn = NativeFunction.From<TranEventFunction>(lowWaterMarkFn);
        }

        /// <summary>
        /// Hands the message to the kernel; the data and the user's name stay valid for the call only.
        /// </summary>
        protected virtual void HandleTranMessage(SessionProxy sender, IMessage message, ITask originatingTask, IUser user)
        {
            TranMessageFunction msgRecFunc = _msgRecFunc;
            if (msgRecFunc == null)
            {
                return;
            }
            TranEncapsulationMessage tranMessage = (TranEncapsulationMessage)message;
            TorlerenUser torlerenUser = user as TorlerenUser;
            USERINFO_VAR* winUserInfo = (torlerenUser != null && torlerenUser.IsWinUser) ? torlerenUser.WinUserInfo : null;
            IntPtr userName = (user != null) ? Marshal.StringToHGlobalAnsi(user.UserName) : IntPtr.Zero;
            try
            {
                fixed (byte* data = tranMessage.Data)
                {
                    msgRecFunc(_hTran, tranMessage.Type, data, tranMessage.Length, (sbyte*)userName, winUserInfo);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(userName);
            }
        }

        private void HandleHighWaterMarkReachedEvent(SessionProxy sender)
        {
            _highWaterMarkFn?.Invoke(_hTran);
        }

        private void HandleLowWaterMarkReachedEvent(SessionProxy sender)
        {
            _lowWaterMarkFn?.Invoke(_hTran);
        }
    }

    public unsafe partial class PlatformSessionProxyClient
    {
        private TranEventFunction _connectedFunc;
        private TranEventFunction _disconnectedFunc;

        public void SetConnectionCallbacks(IntPtr connectedFunc, IntPtr disconnectedFunc)
        {
            _connectedFunc = NativeFunction.From<TranEventFunction>(connectedFunc);
            _disconnectedFunc = NativeFunction.From<TranEventFunction>(disconnectedFunc);
        }

        private void HandleConnectedEvent(SessionProxy sender)
        {
            _connectedFunc?.Invoke(_hTran);
        }

        private void HandleDisconnectedEvent(SessionProxy sender)
        {
            _disconnectedFunc?.Invoke(_hTran);
        }
    }

    public unsafe partial class PlatformSessionProxyServer
    {
        public PlatformSessionProxyServer(ISession session, PlatformTranManager platformTranManager, Type userType, TranEventFunction highWaterMarkFn, TranEventFunction lowWaterMarkFn)
            : base(session, platformTranManager._taskQueue, userType)
        {
            _platformTranManager = platformTranManager;
            _highWaterMarkFn = highWaterMarkFn;
            _lowWaterMarkFn = lowWaterMarkFn;
        }

        /// <summary>
        /// Nothing to do: the session keeps the user's token, and the kernel is given the user with
        /// each message.
        /// </summary>
        private void HandleUserAddedMessage(SessionProxy sender, IMessage message, ITask originatingTask, IUser user)
        {
        }

        /// <summary>
        /// The client is done with the user: the copy received for it is released.
        /// </summary>
        private void HandleUserRemovedMessage(SessionProxy sender, IMessage message, ITask originatingTask, IUser user)
        {
            (user as IDisposable)?.Dispose();
        }
    }

    public unsafe partial class PlatformTranManager
    {
        private readonly TranOpenFunction _openFunc;
        private readonly TranEventFunction _closeFunc;
        private readonly TranMessageFunction _msgRecFunc;
        internal readonly TranEventFunction _highWaterMarkFn;
        internal readonly TranEventFunction _lowWaterMarkFn;

        /// <summary>
        /// Every session the server accepts gets a tran: openFunc opens it once the session is
        /// connected, closeFunc closes it; messages and water marks go to the other functions.
        /// </summary>
        public PlatformTranManager(short hCluster, IServer server, ITaskQueue taskQueue, void* serviceInst, Type userType,
            IntPtr openFunc, IntPtr closeFunc, IntPtr msgRecFunc, IntPtr highWaterMarkFn, IntPtr lowWaterMarkFn)
        {
            _hCluster = hCluster;
            _server = server;
            _taskQueue = taskQueue;
            _serviceInst = serviceInst;
            _userType = userType;
            _openFunc = NativeFunction.From<TranOpenFunction>(openFunc);
            _closeFunc = NativeFunction.From<TranEventFunction>(closeFunc);
            _msgRecFunc = NativeFunction.From<TranMessageFunction>(msgRecFunc);
            _highWaterMarkFn = NativeFunction.From<TranEventFunction>(highWaterMarkFn);
            _lowWaterMarkFn = NativeFunction.From<TranEventFunction>(lowWaterMarkFn);
            _sessionProxies = new List<PlatformSessionProxyServer>();
            _server.SessionAdded += new SessionEventHandler(HandleSessionAddedEvent);
        }

        private void OpenSessionProxy(PlatformSessionProxyServer proxy)
        {
            proxy.SessionInst = GCHandle.Alloc(proxy);
            proxy._msgRecFunc = _msgRecFunc;
            _sessionProxies.Add(proxy);
            proxy.Tran = _openFunc(_serviceInst, _hCluster, (void*)GCHandle.ToIntPtr(proxy.SessionInst));
        }

        /// <summary>
        /// A proxy that never connected has no tran to close.
        /// </summary>
        private void CloseSessionProxy(PlatformSessionProxyServer proxy)
        {
            RemoveSessionProxy(proxy);
            proxy.Detach();
            if (proxy.SessionInst.IsAllocated)
            {
                _closeFunc(proxy.Tran);
                proxy.SessionInst.Free();
                proxy.SessionInst = new GCHandle();
            }
        }

        internal void RemoveSessionProxy(PlatformSessionProxyServer proxy)
        {
            _sessionProxies.Remove(proxy);
        }
    }
}
