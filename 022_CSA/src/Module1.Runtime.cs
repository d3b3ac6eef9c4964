// The C++ runtime's module state that the glue in Module1.cs reads (native in the product, not in
// the tree). Under Mono this module is an ordinary managed assembly: it is never inside DllMain, has
// no native initializers of its own, and its exit callbacks have nothing to run.
using System;
using System.Runtime.InteropServices;

unsafe internal partial class Module1
{
	internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

	internal static uint __native_dllmain_reason = UInt32.MaxValue;
	internal static uint __native_vcclrit_reason = UInt32.MaxValue;
	internal static __enative_startup_state __native_startup_state = __enative_startup_state.__initialized;
	internal static bool data_nativeInitialized;
	internal static bool data_perProcessInitialized;
	internal static bool data_nativeStartupInitialized;
	internal static bool data_needsUninitialization;
	internal static int data_appDomainCount;
	internal static delegate*<void>* __onexitbegin_m;
	internal static delegate*<void>* __onexitend_m;
	internal static uint __exit_list_size_m;

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool IsNativeModule() { return false; }

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool IsPerProcessModule() { return false; }

	internal static void RunInitializers( RuntimeSupport.LanguageSupport* s ) { data_initialized = 1; }
	internal static void RunDefaultAppDomainInitializers() { }
	internal static void UninitializeProcess() { data_initialized = 0; }
	internal static void _app_exit_callback() { }
	internal static void _exit_callback() { }

	internal static object GetLockObject()
	{
		return _lockHandle == null ? null : GCHandle.FromIntPtr( new IntPtr( _lockHandle ) ).Target;
	}

	internal static void StoreLockObject( object value )
	{
		_lockHandle = value == null ? null : GCHandle.ToIntPtr( GCHandle.Alloc( value ) ).ToPointer();
	}

	internal static void FreeLockObject()
	{
		if( _lockHandle != null )
		{
			GCHandle.FromIntPtr( new IntPtr( _lockHandle ) ).Free();
			_lockHandle = null;
		}
	}

	/// <summary>The kernel's object services (stubs/native/PelnoVikKernel).</summary>
	[DllImport( "PelnoVikCSA.dll", CallingConvention = CallingConvention.Cdecl )]
	internal static extern int getTorlerenHandler();

	[DllImport( "PelnoVikCSA.dll", CallingConvention = CallingConvention.Cdecl )]
	internal static extern int ctDestroyObject( int handler, int hObject );
}
