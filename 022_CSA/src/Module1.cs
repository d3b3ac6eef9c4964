/*
 * Handles the module's start-up and shutdown across application domains and keeps one shared lock.
 * Initialize counts the domain and runs the initializers, storing a message before each stage so a
 * failure can be reported. DomainUnload and Cleanup count the domain back down, and the last
 * domain out uninitializes the process. The lock is one object held through a GCHandle in
 * _lockHandle, with a reference count in _lockRefCount, and the at-exit buffers are set up only
 * while that lock exists. The Is* checks read the native DllMain reason to decide whether managed
 * code may run.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;

unsafe internal partial class Module1
{
	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool IsInDllMain()
	{
		// UInt32.MaxValue marks that no DllMain call is in progress.
		return __native_dllmain_reason != UInt32.MaxValue;
	}

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool IsInProcessAttach()
	{
		return __native_dllmain_reason == 1u;
	}

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool IsInProcessDetach()
	{
		return __native_dllmain_reason == 0u;
	}

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool IsInVcclrit()
	{
		return __native_vcclrit_reason != UInt32.MaxValue;
	}

	/// <summary>
	/// Managed code may run outside DllMain, or inside it while vcclrit is running. Otherwise it is
	/// refused for process attach (reason 1) and detach (reason 0) and allowed for any other
	/// reason.
	/// </summary>
	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool IsSafeForManagedCode()
	{
		if( !IsInDllMain() )
		{
			return true;
		}
		if( IsInVcclrit() )
		{
			return true;
		}
		return !IsInProcessAttach() && !IsInProcessDetach();
	}

	internal static int DoNothing( void* cookie )
	{
		GC.KeepAlive( Int32.MaxValue );
		return 0;
	}

	/// <summary>
	/// A native module needs initialization until native init is done. A per-process module needs
	/// it until per-process init is done, and only while native start-up is still uninitialized.
	/// </summary>
	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool NeedsInitialization()
	{
		return ( IsNativeModule() && !data_nativeInitialized )
			|| ( IsPerProcessModule() && !data_perProcessInitialized && __native_startup_state == __enative_startup_state.__uninitialized );
	}

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool NeedsUninitialization()
	{
		return data_needsUninitialization;
	}

	internal static void ResetInitialized()
	{
		data_initialized = 0;
	}

	internal static void ResetExitStarted()
	{
		data_exitStarted = 0;
	}

	internal static void ResetHasThrown()
	{
		data_hasThrown = false;
	}

	internal static void ResetProgStateM()
	{
		__m_progState_m = RuntimeSupport.Progress.State.NotStarted;
	}

	internal static void ResetFlsProgState()
	{
		__flsProgState = RuntimeSupport.Progress.State.NotStarted;
	}

	internal static void ResetFlsProgStateM()
	{
		__flsProgState_m = RuntimeSupport.Progress.State.NotStarted;
	}

	internal static void ResetProgState()
	{
		__m_progState = RuntimeSupport.Progress.State.NotStarted;
	}

	internal static void InitializeDefaultAppDomain( RuntimeSupport.LanguageSupport* s )
	{
		StringRoot_Set( (StringRoot*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n" );
		RunDefaultAppDomainInitializers();
	}

	[DebuggerStepThrough]
	internal static void InitializeUninitializer( RuntimeSupport.LanguageSupport* s )
	{
		StringRoot_Set( (StringRoot*)s, "The C++ module failed to load during registration for the unload events.\n" );
		nt( new EventHandler( DomainUnload ) );
	}

	internal static void AppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the native exit callback, undoes native start-up only if it had been done, and clears
	/// both the native and per-process initialized flags that NeedsInitialization reads.
	/// </summary>
	internal static int NativeExitCallback( void* cookie )
	{
		_exit_callback();
		data_nativeInitialized = false;
		if( data_nativeStartupInitialized )
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			data_nativeStartupInitialized = false;
		}
		data_perProcessInitialized = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract( Consistency.WillNotCorruptState, Cer.Success )]
	internal static void DomainUnload( object source, EventArgs arguments )
	{
		// Runs only for an initialized module and only on the first unload event, since
		// Interlocked.Exchange returns the old flag. The domain count goes down once, and the
		// process is uninitialized only when the count reaches 0. Example: with two domains
		// loaded, the first unload takes the count to 1 and only runs the app exit callback.
		if( data_initialized != 0 && Interlocked.Exchange( ref data_exitStarted, 1 ) == 0 )
		{
			bool lastDomain = Interlocked.Decrement( ref data_appDomainCount ) == 0;
			_app_exit_callback();
			if( lastDomain )
			{
				UninitializeProcess();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract( Consistency.WillNotCorruptState, Cer.Success )]
	internal static void Cleanup( RuntimeSupport.LanguageSupport* s, Exception innerException )
	{
		// Undoes the count taken in Initialize after a failure. Any exception during the undo is
		// passed to ns together with innerException.
		try
		{
			bool lastDomain = Interlocked.Decrement( ref data_appDomainCount ) == 0;
			AppExitCallback();
			if( lastDomain )
			{
				UninitializeProcess();
			}
		}
		catch( Exception exception )
		{
			ns( innerException, exception );
		}
		catch
		{
			ns( innerException, null );
		}
	}

	[ReliabilityContract( Consistency.WillNotCorruptState, Cer.Success )]
	[DebuggerStepThrough]
	internal static void Initialize( RuntimeSupport.LanguageSupport* s )
	{
		// counted tells the handlers whether the domain count was raised, so Cleanup lowers it
		// only in that case.
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The message is set before RunInitializers and read back through StringRoot_Get if a
			// failure reaches the handlers. InitializeDefaultAppDomain and InitializeUninitializer
			// replace it with their own stage message.
			StringRoot_Set( (StringRoot*)s, "The C++ module failed to load.\n" );
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in the finally block of a constrained region, so a thread abort
			// cannot land between it and counted = true.
			try
			{
			}
			finally
			{
				Interlocked.Increment( ref data_appDomainCount );
				counted = true;
			}
			RunInitializers( s );
		}
		catch( Exception exception )
		{
			if( counted )
			{
				Cleanup( s, exception );
			}
			nq( StringRoot_Get( (StringRoot*)s ), exception );
		}
		catch
		{
			if( counted )
			{
				Cleanup( s, null );
			}
			nq( StringRoot_Get( (StringRoot*)s ), (Exception)null );
		}
	}

	/// <summary>
	/// The LanguageSupport block starts with a StringRoot slot for the failure message; Construct
	/// gives it a handle and Destroy frees it.
	/// </summary>
	internal static RuntimeSupport.LanguageSupport* LanguageSupport_Construct( RuntimeSupport.LanguageSupport* s )
	{
		StringRoot_Allocate( (StringRoot*)s );
		return s;
	}

	internal static void LanguageSupport_Destroy( RuntimeSupport.LanguageSupport* s )
	{
		StringRoot_Free( (StringRoot*)s );
	}

	[DebuggerStepThrough]
	internal static StringRoot* StringRoot_Allocate( StringRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void StringRoot_Free( StringRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static StringRoot* StringRoot_Set( StringRoot* inst, string valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static string StringRoot_Get( StringRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (string)gh.Target;
	}

	/// <summary>
	/// Returns the lock's GCHandle boxed as a ValueType, or null when none is stored.
	/// </summary>
	[DebuggerStepThrough]
	internal static ValueType GetLockHandle()
	{
		if( _lockHandle != null )
		{
			IntPtr handle = new IntPtr( _lockHandle );
			return GCHandle.FromIntPtr( handle );
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static void SetLockObject( object value )
	{
		_lockHandle = null;
		StoreLockObject( value );
	}

	[DebuggerStepThrough]
	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool HasLockObject()
	{
		return GetLockObject() != null;
	}

	/// <summary>
	/// The first reference creates a new lock object and resets the count to 0 before the
	/// increment, so the count is 1 afterwards.
	/// </summary>
	[DebuggerStepThrough]
	internal static void AddLockReference()
	{
		if( !HasLockObject() )
		{
			object lockObject = new object();
			_lockHandle = null;
			StoreLockObject( lockObject );
			_lockRefCount = 0;
		}
		_lockRefCount = _lockRefCount + 1;
	}

	/// <summary>
	/// Does the same as ReleaseLockReference: the lock object is freed when the count reaches 0.
	/// </summary>
	[DebuggerStepThrough]
	internal static void RemoveLockReference()
	{
		_lockRefCount = _lockRefCount - 1;
		if( _lockRefCount == 0 )
		{
			FreeLockObject();
		}
	}

	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		Monitor.Enter( GetLockObject() );
	}

	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit( GetLockObject() );
	}

	[DebuggerStepThrough]
	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool TryEnterLock()
	{
		// Enters only when a lock object exists and reports whether it did, so callers can pair it
		// with TryExitLock.
		bool entered = false;
		if( HasLockObject() )
		{
			Monitor.Enter( GetLockObject() );
			entered = true;
		}
		return entered;
	}

	[DebuggerStepThrough]
	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool TryExitLock()
	{
		bool exited = false;
		if( HasLockObject() )
		{
			Monitor.Exit( GetLockObject() );
			exited = true;
		}
		return exited;
	}

	[DebuggerStepThrough]
	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool AddLockReferenceAndCheck()
	{
		AddLockReference();
		return HasLockObject();
	}

	[DebuggerStepThrough]
	internal static void ReleaseLockReference()
	{
		_lockRefCount = _lockRefCount - 1;
		if( _lockRefCount == 0 )
		{
			FreeLockObject();
		}
	}

	/// <summary>
	/// Sets up the managed at-exit list only while the lock exists. 128 bytes hold 32 entries of 4
	/// bytes each, stored as an encoded pointer with begin equal to end so the list starts empty.
	/// Returns 1 when set up and 0 otherwise.
	/// </summary>
	[DebuggerStepThrough]
	internal static int _initatexit_m()
	{
		int result = 0;
		if( AddLockReferenceAndCheck() == true )
		{
			IntPtr pBuffer = Marshal.AllocHGlobal( 128 );
			__onexitbegin_m = (delegate*<void>*)_encode_pointer( pBuffer.ToPointer() );
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// The same set-up for the application-domain list, except that it returns 1 even when no lock
	/// exists and the list is left unset.
	/// </summary>
	[DebuggerStepThrough]
	internal static int _initatexit_app_domain()
	{
		if( AddLockReferenceAndCheck() == true )
		{
			IntPtr pBuffer = Marshal.AllocHGlobal( 128 );
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer( pBuffer.ToPointer() );
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetModuleHandle()
	{
		return typeof( RuntimeSupport.ThisModule ).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer value is taken as a metadata token and resolved in the module that holds
	/// RuntimeSupport.ThisModule. The result is that method's native entry point, returned as a
	/// function pointer.
	/// </summary>
	[DebuggerStepThrough]
	internal static delegate*<void*> ResolveMethod( delegate*<void*> methodToken )
	{
		IntPtr pMethod;
		RuntimeMethodHandle methodHandle;
		ModuleHandle hModule = GetModuleHandle( );

		methodHandle = hModule.ResolveMethodHandle( (int)(void*)methodToken );
		pMethod = methodHandle.GetFunctionPointer(  );

		return (delegate*<void*>)pMethod.ToPointer( );
	}
}
