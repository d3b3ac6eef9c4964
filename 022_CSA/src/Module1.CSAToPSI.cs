/*
 * Creates the single CSAToPSI block that the CSA entry points work on, and gives access to three
 * of its GCHandle slots: the client at offset 8, the CSA task queue at 16 and the remote tag
 * mapping at 24. Each slot follows one protocol. _Allocate writes a handle with no target into the
 * 4-byte slot, _Set points that handle at an object, and the getter casts the target back. _Free
 * releases the handle and zeroes the slot. _Allocate must come before _Set or any getter, and
 * nothing may read a slot after _Free.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CSA;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Client;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using IClient = Torleren.Platform.PSI.Client.IClient;

unsafe internal partial class Module1
{
	internal static CSA.CSAToPSI* CSAToPSI_theInstance_get(  )
	{
		return theInstance;
	}

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool CSAToPSI_Allocate( Torleren.Platform.Tasks.ITaskQueue csaTaskQueue,
		Torleren.Platform.Tasks.ITaskManager psiClientTaskManager,
		Torleren.Platform.Tasks.DelayedEnqueueManager delayedEnqueueManager,
		List<LocalTagDefinition> localTagDefs )
	{
		// A second call keeps the first block and returns false, so theInstance is made only once.
		if( theInstance != null )
		{
			return false;
		}
		// 57 bytes covers the one-byte running flag at offset 56. If the constructor throws, the
		// finally block deletes the block and the exception propagates with theInstance still
		// unset.
		CSA.CSAToPSI* memory = (CSA.CSAToPSI*)@new( 57u );
		bool constructed = false;
		CSA.CSAToPSI* instance;
		try
		{
			if( memory != null )
			{
				instance = CSAToPSI_ctor( memory, csaTaskQueue, psiClientTaskManager, delayedEnqueueManager, localTagDefs );
			}
			else
			{
				instance = null;
			}
			constructed = true;
		}
		finally
		{
			if( !constructed )
			{
				delete( (void*)memory );
			}
		}
		theInstance = instance;
		return true;
	}

	/// <summary>
	/// Clears the running flag that CSAToPSI_ctor set, so theInstance must already be allocated.
	/// </summary>
	internal static void CSAToPSI_NormalExit( )
	{
		*(SByte*)( (int)theInstance + 56 ) = 0;
	}

	/// <summary>
	/// sessionInstance is the IntPtr form of a GCHandle whose target must be a SessionProxy. The
	/// unwrapped Session goes to the overload in CSAToPSI.cs, which returns 23 for an unknown
	/// cluster.
	/// </summary>
	internal static short CSAToPSI_ClusterAddSession( CSA.CSAToPSI* memory, sbyte* sClusterName, void* sessionInstance )
	{
		SessionProxy sessionProxy;
		IntPtr handlePtr = new IntPtr( sessionInstance );
		GCHandle handle = GCHandle.FromIntPtr( handlePtr );
		sessionProxy = (SessionProxy)handle.Target;
		return CSAToPSI_ClusterAddSession( memory, sClusterName, sessionProxy.Session );
	}

	[DebuggerStepThrough]
	internal static ClientRoot* CSAToPSI_pSClient_Allocate( ClientRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAToPSI_pSClient_Free( ClientRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static ClientRoot* CSAToPSI_pSClient_Set( ClientRoot* inst, IClient valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static IClient CSAToPSI_pSClient( ClientRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (IClient)gh.Target;
	}

	/// <summary>
	/// Reads the same target as CSAToPSI_pSClient.
	/// </summary>
	internal static IClient CSAToPSI_pSClient_get( ClientRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (IClient)gh.Target;
	}

	[DebuggerStepThrough]
	internal static TaskQueueRoot* CSAToPSI_pTaskQueue_Allocate( TaskQueueRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAToPSI_pTaskQueue_Free( TaskQueueRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static TaskQueueRoot* CSAToPSI_pTaskQueue_Set( TaskQueueRoot* inst, ITaskQueue valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static ITaskQueue CSAToPSI_pTaskQueue( TaskQueueRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (ITaskQueue)gh.Target;
	}

	[DebuggerStepThrough]
	internal static TagMappingRoot* CSAToPSI_pTagMapping_Allocate( TagMappingRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAToPSI_pTagMapping_Free( TagMappingRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static TagMappingRoot* CSAToPSI_pTagMapping_Set( TagMappingRoot* inst, Dictionary<TagReference, RemoteTagProxy> valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static Dictionary<TagReference, RemoteTagProxy> CSAToPSI_pTagMapping( TagMappingRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (Dictionary<TagReference, RemoteTagProxy>)gh.Target;
	}
}
