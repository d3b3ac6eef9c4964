/*
 * Keeps a TaskCompletedEventHandler delegate behind a GCHandle in a native slot, so native data
 * can hold it. The helpers allocate an empty handle, set and read its target, and free it. Until
 * _Free, the handle also keeps the delegate from being collected.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Torleren.Platform.Tasks;

unsafe internal partial class Module1
{
	[DebuggerStepThrough]
	internal static TaskCompletedHandlerRoot* CSAAsyncTask_completedHandler_Allocate( TaskCompletedHandlerRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAAsyncTask_completedHandler_Free( TaskCompletedHandlerRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static TaskCompletedHandlerRoot* CSAAsyncTask_completedHandler_Set( TaskCompletedHandlerRoot* inst, TaskCompletedEventHandler valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static TaskCompletedEventHandler CSAAsyncTask_completedHandler( TaskCompletedHandlerRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (TaskCompletedEventHandler)gh.Target;
	}
}
