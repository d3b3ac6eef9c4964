/*
 * Connects managed data-source code to a native library. It declares the native entry points this
 * module calls and keeps managed objects reachable from native structs through GCHandle slots. It
 * also sizes and allocates native arrays, forwards native callbacks to managed managers, and runs
 * module load and unload. Native structs hold a GCHandle as a 64-bit value in their first 8 bytes,
 * and each handle kind is used in the order Allocate, then Set or Get, then Free on the same slot.
 * Loading goes through LoadModuleLanguageSupport, which takes a reference on moduleReferenceCount;
 * OnModuleUnload and ReleaseModuleReference give it back and uninitialize when the count reaches
 * zero. A stored object, counted by initDepth, is the lock target and gates setup of the
 * exit-callback lists.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;
using ModuleSupport;
using Torleren.CommonLibrary;
using NativeInterop;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for its whole lifetime, so
    /// a pointer taken to it stays valid. This field is set to 1 by OnModuleUnload through
    /// Interlocked.Exchange, which lets only the first unload notification proceed;
    /// ResetUnloadGuard sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int unloadInProgress;

    /// <summary>
    /// Each Progress field here is written back to Progress.uninitialized by its own Reset method.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress loadProgress;

    [FixedAddressValueType]
    internal static Progress unloadProgress;

    /// <summary>
    /// OnModuleUnload does nothing while this is 0, whatever the state of unloadInProgress;
    /// ResetUnloadRegistered clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int unloadRegistered;

    [FixedAddressValueType]
    internal static bool startupPending;

    [FixedAddressValueType]
    internal static Progress initProgress;

    [FixedAddressValueType]
    internal static Progress shutdownProgress;

    /// <summary>
    /// End of the app-domain exit list; _initatexit_app_domain makes it equal to the begin pointer,
    /// and equal begin and end mean the list holds no entries.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Pointer form of the GCHandle for the stored object; null means no object is stored, and
    /// GetStoredValue then returns null.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* storedValueHandle;

    /// <summary>
    /// Nesting depth of BeginInitStored calls; when DecrementInitDepth brings it to 0 the stored
    /// object is cleared.
    /// </summary>
    [FixedAddressValueType]
    internal static int initDepth;

    /// <summary>
    /// Capacity of the app-domain exit list in entries: 32, which matches the 256-byte block at 8
    /// bytes per function pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain exit list, kept in EncodePointer form, so it must pass through
    /// DecodePointer before it is used as an address.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Reverses EncodePointer; the exit-list pointers are stored encoded, so reading them needs
    /// this call.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public unsafe static extern void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Each import from the server library in this class uses Cdecl and SetLastError = true, so the
    /// runtime saves the native last-error value after every call for Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// Takes the block and its size in bytes; DeleteCounter passes 4, the size of the int it frees.
    /// </summary>
    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void delete(void* p0, ulong p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void ReleaseNativeString(sbyte* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void* AllocateMemory(ulong p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void DeallocateBlock(void* p0, ulong p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe StdStringBuffer* ConnectorCopyAssign(TorlerenConnector* p0, StdStringBuffer* p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe uint ConnectorGetCount(TorlerenConnector* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* malloc(ulong p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe sbyte* GetPreferredLoopbackAddress();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void free(void* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe byte _GetTorlerenEnvBoolean(sbyte* p0, sbyte* p1, byte p2);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

    /// <summary>
    /// Standard bounded copy: p1 is the destination capacity in bytes including the terminator, and
    /// a nonzero return reports a failed copy.
    /// </summary>
    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int strcpy_s(sbyte* p0, ulong p1, sbyte* p2);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe short PlatformTranSessionType(void* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe StdConnectorState* CopyTranSessionState(StdConnectorState* p0, StdStringBuffer* p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe short ConnectorGetNetworkAddresses(TorlerenConnector* p0, a.ConnectorAddressBuffer* p1, short p2);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe short ClusterFind(sbyte* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void exit(int p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe IAsynchReadWriteCallback* AsyncReadWriteCallbackAcquire(IAsynchReadWriteCallback* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void AsyncReadWriteCallbackRelease(IAsynchReadWriteCallback* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe IStatusCallback* StatusCallbackAcquire(IStatusCallback* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void StatusCallbackRelease(IStatusCallback* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe IPublisherSubscriberCallback* PublisherCallbackAcquire(IPublisherSubscriberCallback* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void PublisherCallbackRelease(IPublisherSubscriberCallback* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe HINSTANCE__* GetModuleHandleA(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe LockObject* LockObjectAcquire(LockObject* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void LockObjectRelease(LockObject* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe StdTranHandle* ConnectorGetTranState(TorlerenConnector* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void TranClose(short p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe sbyte* GetCtDataDir();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe uint _GetTorlerenEnvStr(sbyte* p0, sbyte* p1, sbyte* p2, uint p3, sbyte* p4);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int _GetTorlerenEnvLong(sbyte* p0, sbyte* p1, int p2);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int GetEnvLongRangeServer(TORLEREN_SERVICE* p0, sbyte* p1, sbyte* p2, int p3, int p4, int p5);

    /// <summary>
    /// p2 is marshalled as one byte, so it crosses as 0 or 1.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe SmartLock* SmartLockAttach(SmartLock* p0, ILockObject* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void SmartLockDetach(SmartLock* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern byte IsMultiProcess();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void* AllocateAlignedBlock(ulong p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void DeallocateRaw(void* p0);

    /// <summary>
    /// Standard wide-to-multibyte conversion: p0 receives the converted count, p2 is the
    /// destination capacity in bytes and p4 the most characters to convert.
    /// </summary>
    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int wcstombs_s(ulong* p0, sbyte* p1, ulong p2, char* p3, ulong p4);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint GetTickCount();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int FreeLibrary(HINSTANCE__* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* LocalFree(void* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int _stricmp(sbyte* p0, sbyte* p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern byte IsSysExiting();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern byte IsSysAborting();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int RuntimeFieldDefnInit(Torleren.Drivers.DriverRuntime.RuntimeDatabaseFieldDefn* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe Torleren.Drivers.DriverRuntime.RuntimeDatabaseFile* RuntimeDatabaseFileOpen(Torleren.Drivers.DriverRuntime.RuntimeDatabaseFile* p0, StdWideBuffer* p1, StdWideBuffer* p2, StdWideBuffer* p3, StdWideBuffer* p4);

    /// <summary>
    /// The result is marshalled from one byte, so any nonzero byte from native code reads as true.
    /// </summary>
    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool RuntimeDatabaseFileClose(Torleren.Drivers.DriverRuntime.RuntimeDatabaseFile* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe Torleren.Drivers.DriverRuntime.RuntimeDatabaseTable* RuntimeDatabaseFileFindTable(Torleren.Drivers.DriverRuntime.RuntimeDatabaseFile* p0, StdWideBuffer* p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int RuntimeDatabaseTableGetCount(Torleren.Drivers.DriverRuntime.RuntimeDatabaseTable* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe byte* RuntimeDatabaseTableGetRecord(Torleren.Drivers.DriverRuntime.RuntimeDatabaseTable* p0, int p1, int p2);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe Torleren.Drivers.DriverRuntime.RuntimeDatabaseFieldDefn* RuntimeDatabaseTableFindField(Torleren.Drivers.DriverRuntime.RuntimeDatabaseTable* p0, StdWideBuffer* p1);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void** __current_exception_context();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void terminate();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void** __current_exception();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Sleep(uint p0);

    [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void abort();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Empty body: t is never dereferenced, so any pointer, null included, is accepted with no
    /// effect.
    /// </summary>
    internal static unsafe void DestroyAbStorage(StdAllocatorBase* t)
    {
    }

    internal static unsafe void DestroyAdBxty(StdAllocatorBxty* t)
    {
    }

    /// <summary>
    /// Returns a fixed bound without reading t.
    /// </summary>
    internal static unsafe ulong MaxElementCount(StdSizeTraits* t)
    {
        return 9223372036854775806uL;
    }

    /// <summary>
    /// Allocates room for _Count chars of 2 bytes each and returns the block as a char pointer.
    /// </summary>
    internal static unsafe char* AllocateCharBuffer(StdCharAllocator* t, ulong _Count)
    {
        // 9223372036854775807 is the largest count whose doubled size still fits in a ulong (×2 =
        // 18446744073709551614), so larger counts go to ThrowBadArrayLength before the multiply
        // could wrap.
        if (_Count > 9223372036854775807uL)
        {
            ThrowBadArrayLength();
        }
        ulong byteCount = _Count * 2;
        void* result;
        // Blocks of 4096 bytes or more come from AllocateLargeBlock and smaller nonzero ones from
        // AllocateMemory; a zero count yields null with no allocation. For example, 3000 chars is
        // 6000 bytes and takes the large path, while 10 chars is 20 bytes.
        if (byteCount >= 4096)
        {
            result = AllocateLargeBlock(byteCount);
        } else if (byteCount != 0)
        {
            result = AllocateMemory(byteCount);
        } else
        {
            result = null;
        }
        return (char*)result;
    }

    /// <summary>
    /// sessionInst is a GCHandle turned into a pointer; its target must be a
    /// PlatformSessionProxyServer or the cast throws InvalidCastException. The handle is neither
    /// freed nor changed here, so whoever allocated it still owns it.
    /// </summary>
    internal static unsafe void RegisterAlarmSessionProxy(void* sessionInst)
    {
        Torleren.PelnoVik.PlatformTran.PlatformSessionProxyServer platformSessionProxyServer = (Torleren.PelnoVik.PlatformTran.PlatformSessionProxyServer)System.Runtime.InteropServices.GCHandle.FromIntPtr((System.IntPtr)sessionInst).Target;
        Torleren.PelnoVik.DSServers.AlarmDataSource.AlarmSecureWriteManager.RegisterSessionProxy(platformSessionProxyServer);
    }

    /// <summary>
    /// Counterpart of RegisterAlarmSessionProxy; pass the handle whose target was registered so the
    /// same object reaches UnregisterSessionProxy.
    /// </summary>
    internal static unsafe void UnregisterAlarmSessionProxy(void* sessionInst)
    {
        Torleren.PelnoVik.PlatformTran.PlatformSessionProxyServer platformSessionProxyServer = (Torleren.PelnoVik.PlatformTran.PlatformSessionProxyServer)System.Runtime.InteropServices.GCHandle.FromIntPtr((System.IntPtr)sessionInst).Target;
        Torleren.PelnoVik.DSServers.AlarmDataSource.AlarmSecureWriteManager.UnregisterSessionProxy(platformSessionProxyServer);
    }

    /// <summary>
    /// Empty like the other Destroy methods with no body; t is not read.
    /// </summary>
    internal static unsafe void DestroyAyStorage(StdAyStorage* t)
    {
    }

    internal static unsafe void DestroyAzStorage(StdAzStorage* t)
    {
    }

    internal static unsafe void DestroyBaStorage(Torleren.BaStorage* t)
    {
    }

    internal static unsafe void DestroyAeBxty(StdAeBxty* t)
    {
    }

    /// <summary>
    /// Treats the address buffer as a 41-byte char array, so a source of at most 40 characters plus
    /// its terminator fits; the strcpy_s result is returned unchanged, with 0 meaning the copy
    /// succeeded.
    /// </summary>
    internal static unsafe int CopyConnectorString(a.ConnectorAddressBuffer* _Destination, sbyte* _Source)
    {
        return strcpy_s((sbyte*)_Destination, 41uL, _Source);
    }

    /// <summary>
    /// Fixed bound that does not depend on t.
    /// </summary>
    internal static unsafe ulong MaxStringLength(StdStringBuffer* t)
    {
        return 2147483646uL;
    }

    /// <summary>
    /// Reads the GCHandle stored in the first 8 bytes of t and casts its target. The slot must come
    /// from AllocateDataSourceHandle; a target of another type throws InvalidCastException, and a
    /// handle with no target yet gives null.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Torleren.PelnoVik.DSServers.BaseDataSource GetDataSourceFromHandle(DataSourceHandle* t) => (Torleren.PelnoVik.DSServers.BaseDataSource)GCHandle.FromIntPtr((IntPtr)(*(long*)t)).Target;

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe DataSourceHandle* SetDataSourceHandle(DataSourceHandle* t, Torleren.PelnoVik.DSServers.BaseDataSource v)
    {
        // GCHandle is a struct, but setting Target on this copy updates the handle it refers to,
        // so later GetDataSourceFromHandle calls on the same slot see v.
        GCHandle handle = (GCHandle)(IntPtr)(*(long*)t);
        handle.Target = v;
        return t;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot so the struct keeps no value for a released handle; the
    /// slot must be allocated again before the next Set or Get.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeDataSourceHandle(DataSourceHandle* t)
    {
        ((GCHandle)(IntPtr)(*(long*)t)).Free();
        *(long*)t = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe DataSourceHandle* AllocateDataSourceHandle(DataSourceHandle* t)
    {
        // Alloc(null) makes a normal handle with no target; once Set assigns an object, the handle
        // keeps it alive until Free.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(long*)t = (long)intPtr.ToPointer();
        return t;
    }

    /// <summary>
    /// Same slot layout and rules as the data-source handle, but the target is cast to BaseTag.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Torleren.PelnoVik.DSServers.BaseTag GetTagFromHandle(TagHandle* t) => (Torleren.PelnoVik.DSServers.BaseTag)GCHandle.FromIntPtr((IntPtr)(*(long*)t)).Target;

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe TagHandle* SetTagHandle(TagHandle* t, Torleren.PelnoVik.DSServers.BaseTag v)
    {
        // Updates the handle's target in place, as SetDataSourceHandle does; the slot value itself
        // does not change.
        GCHandle handle = (GCHandle)(IntPtr)(*(long*)t);
        handle.Target = v;
        return t;
    }

    /// <summary>
    /// Frees and zeroes the tag slot; pair each AllocateTagHandle with exactly one call.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeTagHandle(TagHandle* t)
    {
        ((GCHandle)(IntPtr)(*(long*)t)).Free();
        *(long*)t = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe TagHandle* AllocateTagHandle(TagHandle* t)
    {
        // Starts the tag slot with a handle that has no target, so GetTagFromHandle returns null
        // until SetTagHandle runs.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(long*)t = (long)intPtr.ToPointer();
        return t;
    }

    internal static unsafe void DestroyAcStorage(StdAcStorage* t)
    {
    }

    /// <summary>
    /// Fixed bound that does not depend on t.
    /// </summary>
    internal static unsafe ulong MaxWideCount(StdWideBuffer* t)
    {
        return 9223372036854775807uL;
    }

    /// <summary>
    /// All work is done by TidyBhStorage on the same pointer.
    /// </summary>
    internal static unsafe void DestroyBhStorage(StdBhStorage* t)
    {
        TidyBhStorage(t);
    }

    /// <summary>
    /// Allocates _Count elements of 48 bytes each. 384307168202282325 × 48 = 18446744073709551600,
    /// the largest multiple of 48 that fits in a ulong, so larger counts are rejected before the
    /// multiply. The size paths match AllocateCharBuffer: 100 elements is 4800 bytes and takes the
    /// large path.
    /// </summary>
    internal static unsafe StdBiArray* AllocateBjArray(StdBjStorage* t, ulong _Count)
    {
        if (_Count > 384307168202282325uL)
        {
            ThrowBadArrayLength();
        }
        ulong byteCount = _Count * 48;
        void* result;
        if (byteCount >= 4096)
        {
            result = AllocateLargeBlock(byteCount);
        } else if (byteCount != 0)
        {
            result = AllocateMemory(byteCount);
        } else
        {
            result = null;
        }
        return (StdBiArray*)result;
    }

    /// <summary>
    /// Builds a user only when all three steps succeed: a session proxy, an authenticator for the
    /// AimCredential type, and UserInfo of type AimUserInfo. Any missing step returns null rather
    /// than throwing.
    /// </summary>
    internal static Torleren.Platform.Transport.IUser GetAimUserFromSession(Torleren.Platform.Transport.SessionProxy sessionProxy)
    {
        Torleren.Platform.Transport.Authentication.User result = null;

        if (sessionProxy != null)
        {
            var authenticator = sessionProxy.GetAuthenticator<Torleren.Platform.Transport.Authentication.AimCredential>();
            if (authenticator != null)
            {
                var aimUserInfo = authenticator.UserInfo as Torleren.Platform.Transport.Authentication.AimUserInfo;
                if (aimUserInfo != null)
                {
                    // Cast throws InvalidCastException if any role is not a RoleIdentity; ToList
                    // copies the roles, so the new User does not depend on later changes to
                    // aimUserInfo.Roles.
                    var roles = ((System.Collections.IEnumerable)aimUserInfo.Roles).Cast<Torleren.Platform.Transport.Authentication.RoleIdentity>().ToList<Torleren.Platform.Transport.Authentication.RoleIdentity>();
                    result = new Torleren.Platform.Transport.Authentication.User(aimUserInfo.UserName, (System.Collections.Generic.IEnumerable<Torleren.Platform.Transport.Authentication.RoleIdentity>)roles);
                }
            }
        }

        return (Torleren.Platform.Transport.IUser)result;
    }

    /// <summary>
    /// The same address is passed as both storage types, so TidyCcStorage sees two views of one
    /// object.
    /// </summary>
    internal static unsafe void DestroyBrStorage(RegionTag16* t)
    {
        TidyCcStorage((StdCcStorage*)t, (StdCfStorage*)t);
    }

    /// <summary>
    /// Registers the one proxy with both I/O managers, secure writes first and then peer driver
    /// comms.
    /// </summary>
    internal static unsafe void RegisterIoSessionProxy(void* sessionInst)
    {
        Torleren.PelnoVik.PlatformTran.PlatformSessionProxyServer sessionProxy = (Torleren.PelnoVik.PlatformTran.PlatformSessionProxyServer)GCHandle.FromIntPtr((IntPtr)sessionInst).Target;
        Torleren.PelnoVik.DSServers.IODataSource.IOSecureWriteManager.RegisterSessionProxy(sessionProxy);
        Torleren.PelnoVik.DSServers.IODataSource.IOPeerDriverComms.RegisterSessionProxy(sessionProxy);
    }

    /// <summary>
    /// Unregisters from the same two managers in the same order as RegisterIoSessionProxy.
    /// </summary>
    internal static unsafe void UnregisterIoSessionProxy(void* sessionInst)
    {
        Torleren.PelnoVik.PlatformTran.PlatformSessionProxyServer sessionProxy = (Torleren.PelnoVik.PlatformTran.PlatformSessionProxyServer)GCHandle.FromIntPtr((IntPtr)sessionInst).Target;
        Torleren.PelnoVik.DSServers.IODataSource.IOSecureWriteManager.UnregisterSessionProxy(sessionProxy);
        Torleren.PelnoVik.DSServers.IODataSource.IOPeerDriverComms.UnregisterSessionProxy(sessionProxy);
    }

    /// <summary>
    /// Writes the node found for _Keyval into the first 8 bytes of result and returns result, so
    /// the call can be used inside an expression.
    /// </summary>
    internal static unsafe StdBvStorage* ConstructBvFromKey(StdBxStorage* t, StdBvStorage* result, StdSizeTraits* _Keyval)
    {
        *(long*)result = FindKeyNode(t, _Keyval);
        return result;
    }

    internal static unsafe void FreeBqStorage(NativeCppBuffer24* t)
    {
        FreeNativeBuffer(t);
    }

    /// <summary>
    /// A zero first word means no buffer is held, so FreeNativeBuffer is called only for a nonzero
    /// value.
    /// </summary>
    internal static unsafe void FreeCjStorage(StdCjStorage* t)
    {
        ulong buffer = (ulong)(*(long*)t);
        if (buffer != 0L)
        {
            FreeNativeBuffer(buffer);
        }
    }

    /// <summary>
    /// 64-byte elements: 288230376151711743 × 64 = 18446744073709551552 still fits in a ulong, so
    /// larger counts are rejected first. 64 elements make exactly 4096 bytes and take the large
    /// path; 63 make 4032 and do not.
    /// </summary>
    internal static unsafe StdCbArray* AllocateCbArray(StdCfStorage* t, ulong _Count)
    {
        if (_Count > 288230376151711743uL)
        {
            ThrowBadArrayLength();
        }
        ulong byteCount = _Count * 64;
        void* result;
        if (byteCount >= 4096)
        {
            result = AllocateLargeBlock(byteCount);
        } else if (byteCount != 0)
        {
            result = AllocateMemory(byteCount);
        } else
        {
            result = null;
        }
        return (StdCbArray*)result;
    }

    /// <summary>
    /// Pointer-sized 8-byte slots: 2305843009213693951 × 8 = 18446744073709551608 fits in a ulong;
    /// 512 pointers make 4096 bytes, the first count that takes the large path.
    /// </summary>
    internal static unsafe IIODevice** AllocateIoDeviceArray(StdChStorage* t, ulong _Count)
    {
        if (_Count > 2305843009213693951uL)
        {
            ThrowBadArrayLength();
        }
        ulong byteCount = _Count * 8;
        void* result;
        if (byteCount >= 4096)
        {
            result = AllocateLargeBlock(byteCount);
        } else if (byteCount != 0)
        {
            result = AllocateMemory(byteCount);
        } else
        {
            result = null;
        }
        return (IIODevice**)result;
    }

    /// <summary>
    /// The cast makes TidyCoStorage act on the same address.
    /// </summary>
    internal static unsafe void DestroyCpStorage(StdCpStorage* t)
    {
        TidyCoStorage((StdCoStorage*)t);
    }

    internal static unsafe void DestroyBlStorage(StdBlStorage* t)
    {
        TidyBlStorage(t);
    }

    /// <summary>
    /// Same 64-byte element size and bound as AllocateCbArray.
    /// </summary>
    internal static unsafe StdCzArray* AllocateCzArray(StdDcStorage* t, ulong _Count)
    {
        if (_Count > 288230376151711743uL)
        {
            ThrowBadArrayLength();
        }
        ulong byteCount = _Count * 64;
        void* result;
        if (byteCount >= 4096)
        {
            result = AllocateLargeBlock(byteCount);
        } else if (byteCount != 0)
        {
            result = AllocateMemory(byteCount);
        } else
        {
            result = null;
        }
        return (StdCzArray*)result;
    }

    /// <summary>
    /// 56-byte elements: 329406144173384850 × 56 = 18446744073709551600, the largest multiple of 56
    /// that fits in a ulong. 74 elements are 4144 bytes and take the large path; 73 are 4088 and do
    /// not.
    /// </summary>
    internal static unsafe StdCxArray* AllocateCxArray(StdDbStorage* t, ulong _Count)
    {
        if (_Count > 329406144173384850uL)
        {
            ThrowBadArrayLength();
        }
        ulong byteCount = _Count * 56;
        void* result;
        if (byteCount >= 4096)
        {
            result = AllocateLargeBlock(byteCount);
        } else if (byteCount != 0)
        {
            result = AllocateMemory(byteCount);
        } else
        {
            result = null;
        }
        return (StdCxArray*)result;
    }

    internal static unsafe void DestroyDiStorage(StdDiStorage* t)
    {
        TidyDhStorage((StdDhStorage*)t);
    }

    /// <summary>
    /// Passes every argument unchanged to UpdateManager.AlarmTranProc.
    /// </summary>
    internal static unsafe void AlarmTranCallback(short hTran, short type, void* pData, int length, void* pInst)
    {
        Torleren.PelnoVik.DSServers.UpdateManager.AlarmTranProc(hTran, type, pData, length, pInst);
    }

    /// <summary>
    /// Passes every argument unchanged to UpdateManager.TrendTranProc.
    /// </summary>
    internal static unsafe void TrendTranCallback(short hTran, short type, void* pData, int length, void* pInst)
    {
        Torleren.PelnoVik.DSServers.UpdateManager.TrendTranProc(hTran, type, pData, length, pInst);
    }

    /// <summary>
    /// Passes the task number straight to UpdateManager.EventsKernelTask.
    /// </summary>
    internal static void EventsKernelTaskWrapper(short task)
    {
        Torleren.PelnoVik.DSServers.UpdateManager.EventsKernelTask(task);
    }

    internal static unsafe void DestroyBdStorage(RegionBlock24* t)
    {
        TidyRegionBlock(t);
    }

    /// <summary>
    /// The iterator's only state is the node pointer, written into its first 8 bytes; t is returned
    /// for chaining.
    /// </summary>
    internal static unsafe StdEventNodeIterator* InitEventNodeIterator(StdEventNodeIterator* t, StdEventNode* _Pnode, StdEventList* _Plist)
    {
        *(long*)t = (long)_Pnode;
        return t;
    }

    /// <summary>
    /// Empty: the range is not walked, so elements between _First and _Last get no per-item release
    /// here.
    /// </summary>
    internal static unsafe void ReleaseEventItemRange(Torleren.PelnoVik.DSServers.EVENT_ITEM** _First, Torleren.PelnoVik.DSServers.EVENT_ITEM** _Last, StdEventItemAllocator* _Al)
    {
    }

    /// <summary>
    /// This method and DestroyElStorage both route to TidyEkStorage through a cast of the same
    /// address.
    /// </summary>
    internal static unsafe void DestroyEjStorage(StdEjStorage* t)
    {
        TidyEkStorage((StdEkStorage*)t);
    }

    /// <summary>
    /// Same 48-byte element size and bound as AllocateBjArray.
    /// </summary>
    internal static unsafe StdEventNode* AllocateEcArray(StdEcStorage* t, ulong _Count)
    {
        if (_Count > 384307168202282325uL)
        {
            ThrowBadArrayLength();
        }
        ulong byteCount = _Count * 48;
        void* result;
        if (byteCount >= 4096)
        {
            result = AllocateLargeBlock(byteCount);
        } else if (byteCount != 0)
        {
            result = AllocateMemory(byteCount);
        } else
        {
            result = null;
        }
        return (StdEventNode*)result;
    }

    internal static unsafe void DestroyElStorage(StdElStorage* t)
    {
        TidyEkStorage((StdEkStorage*)t);
    }

    /// <summary>
    /// Same 8-byte slot size and bound as AllocateIoDeviceArray.
    /// </summary>
    internal static unsafe Torleren.PelnoVik.DSServers.EVENT_ITEM** AllocateEventItemArray(StdEventItemAllocator* t, ulong _Count)
    {
        if (_Count > 2305843009213693951uL)
        {
            ThrowBadArrayLength();
        }
        ulong byteCount = _Count * 8;
        void* result;
        if (byteCount >= 4096)
        {
            result = AllocateLargeBlock(byteCount);
        } else if (byteCount != 0)
        {
            result = AllocateMemory(byteCount);
        } else
        {
            result = null;
        }
        return (Torleren.PelnoVik.DSServers.EVENT_ITEM**)result;
    }

    /// <summary>
    /// t is not used; only counter is released, with size 4 to match the int it holds.
    /// </summary>
    internal static unsafe void DeleteCounter(CounterHolder* t, int* counter)
    {
        delete(counter, 4uL);
    }

    /// <summary>
    /// Carries both the first failure and the one raised while cleaning up, so neither is lost;
    /// nestedException is null when the cleanup failure was not an Exception.
    /// </summary>
    internal static void ThrowModuleLoadNestedException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadError(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadErrorWithInner(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// The handler runs when ModuleUninitializer raises its event; FailModuleUnloadRegistration
    /// uses this to hook OnModuleUnload.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns false for the reason values 0 and 1 and true for any other value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return __scrt_native_dllmain_reason switch
        {
            0 => false,
            1 => false,
            _ => true,
        };
    }

    /// <summary>
    /// Returns 0 for any cookie.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeStartupActive()
    {
        // True in either of two cases: default-domain startup whose domain is not yet initialized,
        // or allowed native startup that is neither registered nor past the uninitialized state.
        return (IsDefaultDomainStartup() && !defaultDomainInitialized) || (IsNativeStartupAllowed() && !nativeStartupRegistered && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsModuleInitialized()
    {
        return moduleInitialized;
    }

    /// <summary>
    /// This and the following Reset and Clear helpers each put one field back to its start value
    /// with a plain write. They take no lock and leave moduleReferenceCount untouched.
    /// </summary>
    internal static void ResetUnloadRegistered()
    {
        unloadRegistered = 0;
    }

    internal static void ResetUnloadGuard()
    {
        unloadInProgress = 0;
    }

    internal static void ClearStartupPending()
    {
        startupPending = false;
    }

    internal static void ResetInitProgress()
    {
        initProgress = Progress.uninitialized;
    }

    internal static void ResetLoadProgress()
    {
        loadProgress = Progress.uninitialized;
    }

    internal static void ResetShutdownProgress()
    {
        shutdownProgress = Progress.uninitialized;
    }

    internal static void ResetUnloadProgress()
    {
        unloadProgress = Progress.uninitialized;
    }

    /// <summary>
    /// The message is set before InitializeDefaultDomain runs, so if that call throws, a caller
    /// that reports GetModuleErrorMessage, as LoadModuleLanguageSupport does, names this step.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe void FailModuleAppDomainInit(LanguageSupport* t)
    {
        SetModuleErrorMessage((ModuleErrorHandle*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomain();
    }

    /// <summary>
    /// Sets the step message first for the same reason as FailModuleAppDomainInit, then hooks
    /// OnModuleUnload into the module uninitializer.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FailModuleUnloadRegistration(LanguageSupport* t)
    {
        SetModuleErrorMessage((ModuleErrorHandle*)t, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(OnModuleUnload);
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callback, then clears the startup flags so a later startup check in
    /// IsNativeStartupActive starts over; the cookie is ignored and 0 is returned.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int RunExitCallbackAndCleanup(void* cookie)
    {
        _exit_callback();
        defaultDomainInitialized = false;
        // _cexit runs only if the native runtime was initialized; resetting the state and flag
        // afterwards keeps it from running twice.
        if (nativeCrtInitialized)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            nativeCrtInitialized = false;
        }
        nativeStartupRegistered = false;

        return 0;
    }

    /// <summary>
    /// The Interlocked.Exchange test lets one caller through even if the unload event fires more
    /// than once. That caller gives back a reference and runs the app exit callback, and it
    /// uninitializes only if this was the last reference.
    /// </summary>
    [SecurityCritical]
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnModuleUnload(object sender, EventArgs e)
    {
        if (unloadRegistered != 0 && Interlocked.Exchange(ref unloadInProgress, 1) == 0)
        {
            // The decrement result is captured before the callback runs, so whether to
            // uninitialize does not depend on what the callback does to the count.
            bool lastReference = Interlocked.Decrement(ref moduleReferenceCount) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                UninitializeModule();
            }
        }
    }

    /// <summary>
    /// Same release order as OnModuleUnload, but any failure is rethrown wrapped together with
    /// innerException, the error that caused the release.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void ReleaseModuleReference(LanguageSupport* t, Exception innerException)
    {
        try
        {
            bool lastReference = Interlocked.Decrement(ref moduleReferenceCount) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                UninitializeModule();
            }
        } catch (Exception nestedException)
        {
            ThrowModuleLoadNestedException(innerException, nestedException);
        } catch
        {
            ThrowModuleLoadNestedException(innerException, null);
        }
    }

    /// <summary>
    /// Allocates the error-message handle inside t and returns t; FreeModuleHandleHolder must
    /// release it.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* CreateModuleHandleHolder(LanguageSupport* t)
    {
        AllocateModuleErrorHandle((ModuleErrorHandle*)t);
        return t;
    }

    [SecurityCritical]
    internal static unsafe void FreeModuleHandleHolder(LanguageSupport* t)
    {
        FreeModuleErrorHandle((ModuleErrorHandle*)t);
    }

    /// <summary>
    /// Takes one module reference, initializes, and on any failure returns the reference and
    /// rethrows as a ModuleLoadException.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void LoadModuleLanguageSupport(LanguageSupport* t)
    {
        bool referenceTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // A generic message is set first; step helpers such as FailModuleAppDomainInit replace
            // it, so the error thrown below names the last step that began.
            SetModuleErrorMessage((ModuleErrorHandle*)t, "The C++ module failed to load.\n");
            // The increment sits in an empty try's finally so a thread abort cannot fall between
            // taking the reference and setting referenceTaken.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            } finally
            {
                Interlocked.Increment(ref moduleReferenceCount);
                referenceTaken = true;
            }
            // If this throws, the catch blocks below release the reference only when
            // referenceTaken is true, which keeps the count balanced.
            InitializeModule(t);
        } catch (Exception ex)
        {
            // GetModuleErrorMessage is read after ReleaseModuleReference, which throws a nested
            // exception instead if the cleanup itself fails.
            Exception innerException = ex;
            if (referenceTaken)
            {
                ReleaseModuleReference(t, innerException);
            }
            ThrowModuleLoadErrorWithInner(GetModuleErrorMessage((ModuleErrorHandle*)t), innerException);
        } catch
        {
            if (referenceTaken)
            {
                ReleaseModuleReference(t, null);
            }
            ThrowModuleLoadErrorWithInner(GetModuleErrorMessage((ModuleErrorHandle*)t), null);
        }
    }

    /// <summary>
    /// Returns the current message string held by the error handle in t.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetModuleErrorMessage(ModuleErrorHandle* t) => (string)GCHandle.FromIntPtr((IntPtr)(*(long*)t)).Target;

    /// <summary>
    /// Updates the handle's target in place, so the slot stays the same and later reads see v.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ModuleErrorHandle* SetModuleErrorMessage(ModuleErrorHandle* t, string v)
    {
        GCHandle handle = (GCHandle)(IntPtr)(*(long*)t);
        handle.Target = v;
        return t;
    }

    /// <summary>
    /// Frees the error-message handle and zeroes the slot, as the other Free helpers do.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeModuleErrorHandle(ModuleErrorHandle* t)
    {
        ((GCHandle)(IntPtr)(*(long*)t)).Free();
        *(long*)t = 0L;
    }

    /// <summary>
    /// Starts the error slot with a handle that has no target; SetModuleErrorMessage fills it.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe ModuleErrorHandle* AllocateModuleErrorHandle(ModuleErrorHandle* t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(long*)t = (long)intPtr.ToPointer();
        return t;
    }

    /// <summary>
    /// Returns the GCHandle itself, boxed as a ValueType, rather than its target; null means
    /// nothing is stored.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType GetStoredValue()
    {
        if (storedValueHandle != null)
        {
            return GCHandle.FromIntPtr((IntPtr)storedValueHandle);
        }
        return null;
    }

    /// <summary>
    /// The pointer is cleared before StoreValueHandle runs, so the old handle is no longer
    /// referenced from here.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void SetStoredValue(object value)
    {
        storedValueHandle = null;
        StoreValueHandle(value);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasStoredValue()
    {
        return (byte)((GetStoredObject() == null) ? 0 : 1) != 0;
    }

    /// <summary>
    /// The first call, with no stored object, creates one and resets the depth, so depth goes 0 →
    /// 1. A second nested call makes it 2, and the object survives until the depth falls back to 0.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void IncrementInitDepth()
    {
        if (!HasStoredValue())
        {
            SetStoredValue(new object());
            initDepth = 0;
        }
        initDepth = initDepth + 1;
    }

    /// <summary>
    /// Example: after two BeginInitStored calls, the first EndInitStored leaves depth 1 and the
    /// object in place; the second reaches 0 and clears it.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void DecrementInitDepth()
    {
        initDepth = initDepth - 1;
        if (initDepth == 0)
        {
            ClearStoredValue();
        }
    }

    /// <summary>
    /// The stored object must exist, and the same thread must later call ExitStoredLock, since
    /// Monitor ties ownership to the entering thread.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterStoredLock()
    {
        Monitor.Enter(GetStoredObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitStoredLock()
    {
        Monitor.Exit(GetStoredObject());
    }

    /// <summary>
    /// Returns false without locking when no object is stored, so callers should call
    /// TryExitStoredLock only after a true result.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterStoredLock()
    {
        bool result = false;
        if (HasStoredValue())
        {
            EnterStoredLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Exits only when an object is stored; the calling thread must hold the lock taken on that
    /// same object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitStoredLock()
    {
        bool result = false;
        if (HasStoredValue())
        {
            ExitStoredLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Raises the depth, creating the object if needed, then reports whether an object is now
    /// stored; EndInitStored reverses one call.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BeginInitStored()
    {
        IncrementInitDepth();
        return HasStoredValue();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EndInitStored()
    {
        DecrementInitDepth();
    }

    /// <summary>
    /// Returns 1 only when a stored object is present after BeginInitStored; otherwise returns 0
    /// and the list is left unset.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        bool value = true;
        int result = 0;
        if (BeginInitStored() == value)
        {
            // 256 bytes hold 32 pointer-sized entries of 8 bytes; begin and end start equal,
            // marking the list empty, and both are kept encoded.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            onExitBegin = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            onExitEnd = onExitBegin;
            exitListSize = 32L;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same list setup as _initatexit_m for the app-domain list, but it returns 1 whether or not
    /// the list was set up.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        if (BeginInitStored())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32L;
        }
        return 1;
    }

    /// <summary>
    /// Handle of the module that defines ThisModule; ResolveMethodPointer resolves tokens against
    /// it.
    /// </summary>
    [DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The pointer value is cast to an int and used as a method metadata token in this module; the
    /// resolved method's native entry point is returned as a function pointer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        return (delegate*<void*>)GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
    }
}
