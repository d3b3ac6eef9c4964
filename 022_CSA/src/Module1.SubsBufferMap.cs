/*
 * Keeps the subscription event buffer map behind a GCHandle in the slot at offset 20, which
 * CSAToPSI_ctor fills with an empty dictionary. The helpers follow the slot order: allocate an
 * empty handle, set the target, read it, then free the handle and zero the slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CSA;

unsafe internal partial class Module1
{
	[DebuggerStepThrough]
	internal static SubsBufferMapRoot* CSAToPSI_subsBufferMap_Allocate( SubsBufferMapRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAToPSI_subsBufferMap_Free( SubsBufferMapRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static SubsBufferMapRoot* CSAToPSI_subsBufferMap_Set( SubsBufferMapRoot* inst, Dictionary<SubsEventBuffer, SubsEventBuffer> valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static Dictionary<SubsEventBuffer, SubsEventBuffer> CSAToPSI_subsBufferMap( SubsBufferMapRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (Dictionary<SubsEventBuffer, SubsEventBuffer>)gh.Target;
	}
}
