// The native half of the peer driver communications (C++ in the product, not in the tree), written
// from their callers: the drivers of redundant IO servers exchange messages (PeerDriverMessage) and
// validate their devices with each other (PeerValidation, answered by PeerValidationAck) over the
// sessions between the servers. A driver hooks its functions in through the hook tasks, on the IO
// data sources' task queue; each received message goes to every function hooked for it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeInterop;
using Torleren.PelnoVik.PlatformMessages;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.PelnoVik.DSServers
{
    /// <summary>
    /// Called with the sending and target units, the message bytes and their length.
    /// HandlePeerMessage points the unit pointers at its own locals and the data pointer at an
    /// array it pins only for this call, so a hook must copy anything it keeps.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void PeerMessageCallback(void* userData, _LogicalUnitID* fromUnit, _LogicalUnitID* toUnit, byte* data, int length);

    /// <summary>A driver's answer to a peer's validation request: nonzero when it accepts it.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate byte PeerValidationCallback(void* userData, _LogicalUnitID* unit, char* driverName, char* ioDeviceName);

    /// <summary>
    /// Tells a driver how the peer answered its validation request. Success arrives as 1 or 0,
    /// converted from the acknowledgement's bool in HandlePeerValidationAck.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void PeerValidationAckCallback(void* userData, _LogicalUnitID* unit, byte success);

    /// <summary>The native module's helpers for the containers of the peer driver communications.</summary>
    internal static unsafe class NativeModule
    {
        /// <summary>
        /// Passes the storage of a hook list, as made by NewSlot in the PeerDriverCommunications
        /// constructor, to DestroyBlStorage.
        /// </summary>
        public static void DestroyCallbackList(StdBlStorage* callbacks) { Module1.DestroyBlStorage(callbacks); }
        public static void DestroyStatusCallbackMap(StdMapBase* map, StdDbStorage* storage) { Module1.FreeSlot(map); }
        public static void Delete(void* block, ulong size) { Module1.delete(block, size); }
    }

    public partial class PeerDriverCommunications
    {
        /// <summary>A hooked driver function and the data it is called with.</summary>
        private unsafe struct Hook<T>
        {
            /// <summary>
            /// Passed back unchanged as the first argument of every call of Function.
            /// </summary>
            public void* UserData;
            public T Function;
        }

        /// <summary>
        /// Each of the three hook lists starts empty and is kept behind a native storage slot made
        /// by NewSlot. Hooks reads the list back from its slot and casts it, so the element type
        /// given to Hooks must be the one created here for that field.
        /// </summary>
        public unsafe PeerDriverCommunications()
        {
            m_sessionToProxy = new Dictionary<ISession, SessionProxy>();
            m_messageCallbacks = Module1.NewSlot<StdBlStorage>(new List<Hook<PeerMessageCallback>>());
            m_validationCallbacks = Module1.NewSlot<StdBlStorage>(new List<Hook<PeerValidationCallback>>());
            m_validationAckCallbacks = Module1.NewSlot<StdBlStorage>(new List<Hook<PeerValidationAckCallback>>());
        }

        private static unsafe List<Hook<T>> Hooks<T>(StdBlStorage* callbacks)
        {
            return (List<Hook<T>>)Module1.GetSlot(callbacks);
        }

        /// <summary>
        /// Each call appends a hook, even for a function that is already registered, so a duplicate
        /// registration is called twice per message. Hooks run in registration order. Registering
        /// from inside a hook while a message is being dispatched would change the list during
        /// enumeration, and List rejects that with InvalidOperationException.
        /// </summary>
        public unsafe void RegisterMessageHandler(void* userData, IntPtr peerMsgCallback)
        {
            Hooks<PeerMessageCallback>(m_messageCallbacks).Add(new Hook<PeerMessageCallback> { UserData = userData, Function = Marshal.GetDelegateForFunctionPointer<PeerMessageCallback>(peerMsgCallback) });
        }

        public unsafe void RegisterPeerValidatorHandler(void* userData, IntPtr peerValidationCallback, IntPtr peerValidationAckCallback)
        {
            // Both lists get one entry per call with the same userData, so their entries stay
            // paired by position.
            Hooks<PeerValidationCallback>(m_validationCallbacks).Add(new Hook<PeerValidationCallback> { UserData = userData, Function = Marshal.GetDelegateForFunctionPointer<PeerValidationCallback>(peerValidationCallback) });
            Hooks<PeerValidationAckCallback>(m_validationAckCallbacks).Add(new Hook<PeerValidationAckCallback> { UserData = userData, Function = Marshal.GetDelegateForFunctionPointer<PeerValidationAckCallback>(peerValidationAckCallback) });
        }

        private unsafe PeerDriverMessage BuildPeerMessage(_LogicalUnitID* fromUnit, _LogicalUnitID* toUnit, byte[] msgData)
        {
            return new PeerDriverMessage(UnitOf(fromUnit), UnitOf(toUnit), msgData);
        }

        private unsafe PeerValidation BuildValidationMessage(_LogicalUnitID* unit, StdWideBuffer* driverName, StdWideBuffer* ioDeviceName)
        {
            // The two names are read through their text fields into new managed strings.
            return new PeerValidation(UnitOf(unit), new string(driverName->text), new string(ioDeviceName->text));
        }

        private static unsafe LogicalUnitID UnitOf(_LogicalUnitID* unit)
        {
            // Only NetworkNumber and Priority are copied. The overload below does the reverse
            // conversion with the same two fields.
            LogicalUnitID id;
            id.NetworkNumber = unit->NetworkNumber;
            id.Priority = unit->Priority;
            return id;
        }

        private static _LogicalUnitID UnitOf(LogicalUnitID unit)
        {
            _LogicalUnitID id;
            id.NetworkNumber = unit.NetworkNumber;
            id.Priority = unit.Priority;
            return id;
        }

        private unsafe void HandlePeerMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            PeerDriverMessage peerMessage = (PeerDriverMessage)message;
            _LogicalUnitID fromUnit = UnitOf(peerMessage.FromUnit);
            _LogicalUnitID toUnit = UnitOf(peerMessage.ToUnit);
            // Pinning keeps the array from moving while the native hooks read it. A null or empty
            // array gives the hooks a null pointer. The length passed is peerMessage.Length, not
            // the size of the array.
            fixed (byte* data = peerMessage.Data)
            {
                foreach (Hook<PeerMessageCallback> hook in Hooks<PeerMessageCallback>(m_messageCallbacks))
                {
                    // Every hook gets the same three pointers, so a hook that writes through them
                    // changes what the later hooks see.
                    hook.Function(hook.UserData, &fromUnit, &toUnit, data, peerMessage.Length);
                }
            }
        }

        /// <summary>The request is accepted when a hooked driver accepts it; the peer is told either way.</summary>
        private unsafe void HandlePeerValidation(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            PeerValidation validation = (PeerValidation)message;
            _LogicalUnitID unit = UnitOf(validation.Unit);
            // Starts false, so with no hooks registered the peer is still sent a negative
            // acknowledgement.
            bool success = false;
            fixed (char* driverName = validation.DriverName)
            fixed (char* ioDeviceName = validation.IODeviceName)
            {
                foreach (Hook<PeerValidationCallback> hook in Hooks<PeerValidationCallback>(m_validationCallbacks))
                {
                    // The |= operator does not short-circuit, so every hook is called even after
                    // one has accepted. For example, hooks answering 0, 2 and 0 give success true.
                    success |= hook.Function(hook.UserData, &unit, driverName, ioDeviceName) != 0;
                }
            }
            // The reply carries the request's own unit back over the session proxy it came from.
            sender.Send(new PeerValidationAck(validation.Unit, success));
        }

        private unsafe void HandlePeerValidationAck(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            PeerValidationAck ack = (PeerValidationAck)message;
            _LogicalUnitID unit = UnitOf(ack.Unit);
            foreach (Hook<PeerValidationAckCallback> hook in Hooks<PeerValidationAckCallback>(m_validationAckCallbacks))
            {
                hook.Function(hook.UserData, &unit, (byte)(ack.Success ? 1 : 0));
            }
        }

        private void HandleSessionProxyConnectedEvent(SessionProxy sender)
        {
            // Connection changes are only logged, at Information level under the DataSource
            // category. No hook is told of them.
            Logger.Write("PeerDriverCommunications: peer session " + sender.Session.Name + " connected", 0, System.Diagnostics.TraceEventType.Information, "DataSource");
        }

        private void HandleSessionProxyDisconnectedEvent(SessionProxy sender)
        {
            Logger.Write("PeerDriverCommunications: peer session " + sender.Session.Name + " disconnected", 0, System.Diagnostics.TraceEventType.Information, "DataSource");
        }

        private void HandleSessionProxyAuthenticationChangedEvent(SessionProxy sender)
        {
            Logger.Write("PeerDriverCommunications: peer session " + sender.Session.Name + " authentication " + sender.AuthenticationLevel, 0, System.Diagnostics.TraceEventType.Information, "DataSource");
        }
    }

    public partial class PeerHookPeerMessagesTask
    {
        /// <summary>
        /// Stored as the raw native function pointer. It is not converted to a delegate here.
        /// </summary>
        private IntPtr m_peerMsgCallback;

        /// <summary>Hooks a driver's peer message function (a PeerMessageCallback) in, with its data.</summary>
        public unsafe PeerHookPeerMessagesTask(ITaskQueue taskQueue, void* userData, IntPtr peerMsgCallback)
            : base(taskQueue)
        {
            m_userData = userData;
            m_peerMsgCallback = peerMsgCallback;
        }
    }

    public partial class PeerHookPeerValidationTask
    {
        private IntPtr m_peerValidationCallback;
        private IntPtr m_peerValidationAckCallback;

        /// <summary>Hooks a driver's validation functions (PeerValidationCallback, PeerValidationAckCallback) in.</summary>
        public unsafe PeerHookPeerValidationTask(ITaskQueue taskQueue, void* userData, IntPtr peerValidationCallback, IntPtr peerValidationAckCallback)
            : base(taskQueue)
        {
            m_userData = userData;
            m_peerValidationCallback = peerValidationCallback;
            m_peerValidationAckCallback = peerValidationAckCallback;
        }
    }

    public partial class PeerTranManager
    {
        /// <summary>The sessions to the other IO servers of a cluster, by their trans and server names.</summary>
        public unsafe PeerTranManager(short clusterHandle, string clusterName)
        {
            _clusterHandle = clusterHandle;
            // StringToHGlobalAnsi allocates unmanaged memory holding an ANSI copy of the name.
            // ReleaseResources frees it, so it must run once per instance.
            _clusterName = (sbyte*)Marshal.StringToHGlobalAnsi(clusterName);
            _peerTrans = new Dictionary<short, ISession>();
            _IOServerToPeerSession = new Dictionary<string, ISession>();
        }

        /// <summary>The kernel opened a tran to the IO server over this session.</summary>
        public void AddPeerTran(short hTran, string peerServerName, ISession session)
        {
            // The indexer overwrites, so a repeated tran handle or server name replaces the
            // earlier session instead of throwing. Both maps end up referring to the same session
            // object.
            _peerTrans[hTran] = session;
            _IOServerToPeerSession[peerServerName] = session;
        }

        private unsafe void ReleaseResources()
        {
            _peerTrans.Clear();
            _IOServerToPeerSession.Clear();
            // The pointer is cleared after FreeHGlobal so the field no longer refers to the freed
            // block.
            Marshal.FreeHGlobal((IntPtr)_clusterName);
            _clusterName = null;
        }
    }
}
