/*
 * Declares the static state that the start-up and shutdown code in Module1.cs reads and writes,
 * and the native functions that code calls. Each field is marked FixedAddressValueType, so it
 * keeps one address for the life of the application domain and can be reached through native
 * pointers. Every DllImport binds to PelnoVikCSA.dll with SetLastError set, using Cdecl, or
 * StdCall for Sleep, GetModuleHandleA and WideCharToMultiByte. _getFiberPtrId and
 * __security_init_cookie are declared as unmanaged methods without a DllImport.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// The first DomainUnload sets this to 1 through Interlocked.Exchange, so unload work runs
	/// once; ResetExitStarted sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int data_exitStarted;

	/// <summary>
	/// This and the other three Progress.State fields are returned to NotStarted by the Reset
	/// functions in Module1.cs.
	/// </summary>
	[FixedAddressValueType]
	internal static RuntimeSupport.Progress.State __m_progState;

	/// <summary>
	/// Cleared by ResetHasThrown.
	/// </summary>
	[FixedAddressValueType]
	internal static bool data_hasThrown;

	[FixedAddressValueType]
	internal static RuntimeSupport.Progress.State __flsProgState;

	/// <summary>
	/// DomainUnload does nothing while this is 0; ResetInitialized clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int data_initialized;

	[FixedAddressValueType]
	internal static RuntimeSupport.Progress.State __m_progState_m;

	[FixedAddressValueType]
	internal static RuntimeSupport.Progress.State __flsProgState_m;

	/// <summary>
	/// _initatexit_app_domain sets this to 32 together with the two pointers below. Begin and end
	/// start equal, so the list starts empty in a 128-byte buffer.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	unsafe internal static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	unsafe internal static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// The GCHandle, as a raw pointer, of the object EnterLock and ExitLock lock on. GetLockHandle
	/// turns it back into a GCHandle when it is not null.
	/// </summary>
	[FixedAddressValueType]
	unsafe internal static void* _lockHandle;

	/// <summary>
	/// Counts AddLockReference calls not yet matched; the lock object is freed when the count drops
	/// to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int _lockRefCount;

	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern void* _getFiberPtrId();

	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	/// <summary>
	/// StdCall, unlike the Cdecl imports around it.
	/// </summary>
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void nq(string p0, Exception p1);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void nq(string p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void nr();
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ns(Exception p0, Exception p1);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void nt(EventHandler p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();
	/// <summary>
	/// Used by _initatexit_m and _initatexit_app_domain on the buffers they allocate, before the
	/// pointers are stored.
	/// </summary>
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern void* _encode_pointer(void* p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern void* _decode_pointer(void* p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern void* _encoded_null();
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void terminate();
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern HINSTANCE__* GetModuleHandleA(sbyte* p0);
	/// <summary>
	/// Allocates the native blocks for CSAToPSI (57 bytes), its licensed-tag record (16 bytes) and
	/// the value cache (8 bytes).
	/// </summary>
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern void* @new(uint p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern int __CxxDetectRethrow(void* p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern void __CxxUnregisterExceptionObject(void* p0, int p1);
	/// <summary>
	/// Frees a block whose constructor threw, from the finally blocks in CSAToPSI_Allocate and
	/// CSATagValueCache_Allocate.
	/// </summary>
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern void delete(void* p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern int __CxxRegisterExceptionObject(void* p0, void* p1);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void exit(int p0);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern int strncpy_s(sbyte* p0, uint p1, sbyte* p2, uint p3);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern int strcpy_s(sbyte* p0, uint p1, sbyte* p2);
	[DllImport("PelnoVikCSA.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	unsafe public static extern uint strlen(sbyte* p0);
}
