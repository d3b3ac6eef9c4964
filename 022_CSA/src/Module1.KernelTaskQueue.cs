/*
 * Keeps a KernelTaskQueue behind a GCHandle in a 4-byte native slot. Unlike the other slot
 * helpers, _Allocate stores the queue at once. _Set replaces it, _Free releases the handle and
 * zeroes the slot, and CSAKernelTaskQueue_Sys and CSAKernelTaskQueue_Data both return the same
 * target.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Torleren.PelnoVik.Kernel;

unsafe internal partial class Module1
{
	internal static KernelTaskQueueRoot* CSAKernelTaskQueue_Allocate( KernelTaskQueueRoot* tgtInst, KernelTaskQueue valToSet )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( valToSet );
		*(Int32*)tgtInst = (Int32)ip;
		return tgtInst;
	}

	[DebuggerStepThrough]
	internal static void CSAKernelTaskQueue_Free( KernelTaskQueueRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static KernelTaskQueueRoot* CSAKernelTaskQueue_Set( KernelTaskQueueRoot* tgtInst, KernelTaskQueue valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)tgtInst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return tgtInst;
	}

	internal static KernelTaskQueue CSAKernelTaskQueue_Sys( KernelTaskQueueRoot* tgtInst )
	{
		IntPtr ip = new IntPtr( *(Int32*)tgtInst );
		GCHandle gh = (GCHandle)ip;
		return (KernelTaskQueue)gh.Target;
	}

	internal static KernelTaskQueue CSAKernelTaskQueue_Data( KernelTaskQueueRoot* tgtInst )
	{
		IntPtr ip = new IntPtr( *(Int32*)tgtInst );
		GCHandle gh = (GCHandle)ip;
		return (KernelTaskQueue)gh.Target;
	}
}
