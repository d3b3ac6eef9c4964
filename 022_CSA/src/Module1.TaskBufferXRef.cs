/*
 * Keeps a one-to-one dictionary between tasks and async task buffers behind a GCHandle in a 4-byte
 * native slot. _Allocate gives the slot an empty handle, _Set stores the dictionary, the reader
 * casts it back, and _Free releases the handle and zeroes the slot. The slot must not be read
 * after that.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CSA;
using Torleren.Platform.Collections.Generic;
using Torleren.Platform.Tasks;

unsafe internal partial class Module1
{
	[DebuggerStepThrough]
	internal static TaskBufferXRefRoot* CSAAsyncTask_TaskBufferXRef_Allocate( TaskBufferXRefRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAAsyncTask_TaskBufferXRef_Free( TaskBufferXRefRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static TaskBufferXRefRoot* CSAAsyncTask_TaskBufferXRef_Set( TaskBufferXRefRoot* inst, DictionaryOneToOne<ITask, AsyncTaskBuffer> valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static DictionaryOneToOne<ITask, AsyncTaskBuffer> CSAAsyncTask_TaskBufferXRef( TaskBufferXRefRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (DictionaryOneToOne<ITask, AsyncTaskBuffer>)gh.Target;
	}
}
