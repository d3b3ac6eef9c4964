/*
 * Keeps the LocalTagResolver, which CSAToPSI_ctor fills with the local tag definitions, behind a
 * GCHandle at offset 12 of the CSAToPSI block. It uses the same allocate, set, read and free order
 * as the other slots.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Torleren.Platform.PSI.Client;

unsafe internal partial class Module1
{
	[DebuggerStepThrough]
	internal static TagResolverRoot* CSAToPSI_pTagResolver_Allocate( TagResolverRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAToPSI_pTagResolver_Free( TagResolverRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static TagResolverRoot* CSAToPSI_pTagResolver_Set( TagResolverRoot* inst, LocalTagResolver valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static LocalTagResolver CSAToPSI_pTagResolver( TagResolverRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (LocalTagResolver)gh.Target;
	}
}
