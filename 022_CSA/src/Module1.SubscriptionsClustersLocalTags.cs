/*
 * Gives access to three GCHandle slots of the CSAToPSI block: the subscription table at offset 0,
 * the resolved-tag table at 4 and the cluster list at 44. Each group of four helpers keeps the
 * same order. _Allocate writes a handle with no target, _Set stores the object, the getter casts
 * it back, and _Free releases the handle and writes 0. The two tables hand out the integer handles
 * the kernel uses for subscriptions and resolved tags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Torleren.Platform.Collections.Generic;
using Torleren.Platform.PSI.Client;

unsafe internal partial class Module1
{
	[DebuggerStepThrough]
	internal static SubscriptionTableRoot* CSATagSubscriptions_tagSubscriptions_Allocate( SubscriptionTableRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSATagSubscriptions_tagSubscriptions_Free( SubscriptionTableRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static SubscriptionTableRoot* CSATagSubscriptions_tagSubscriptions_Set( SubscriptionTableRoot* inst, TableInt<SubscriptionProxy> valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static TableInt<SubscriptionProxy> CSATagSubscriptions_tagSubscriptions( SubscriptionTableRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (TableInt<SubscriptionProxy>)gh.Target;
	}

	[DebuggerStepThrough]
	internal static ClusterListRoot* CSAClusters_clusterList_Allocate( ClusterListRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAClusters_clusterList_Free( ClusterListRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static ClusterListRoot* CSAClusters_clusterList_Set( ClusterListRoot* inst, Dictionary<string, ClusterProxy> valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	/// <summary>
	/// The size of this list decides whether CSAPluginCoreUtility_Collapse keeps cluster names.
	/// </summary>
	internal static Dictionary<string, ClusterProxy> CSAClusters_clusterList( ClusterListRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (Dictionary<string, ClusterProxy>)gh.Target;
	}

	[DebuggerStepThrough]
	internal static LocalTagTableRoot* CSALocalTags_localTags_Allocate( LocalTagTableRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSALocalTags_localTags_Free( LocalTagTableRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static LocalTagTableRoot* CSALocalTags_localTags_Set( LocalTagTableRoot* inst, TableInt<Torleren.Platform.PSI.Client.ITag> valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	/// <summary>
	/// Holds the tags from CSAToPSI_Resolve, whether local or remote.
	/// </summary>
	internal static TableInt<Torleren.Platform.PSI.Client.ITag> CSALocalTags_localTags( LocalTagTableRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (TableInt<Torleren.Platform.PSI.Client.ITag>)gh.Target;
	}
}
