/*
 * Keeps a dictionary of status-changed handlers, keyed by TagReference, behind a GCHandle in a
 * 4-byte native slot. _Allocate writes a handle with no target, the set function points it at the
 * dictionary, and _Free releases it and zeroes the slot. The two readers differ only in the case
 * of their names and return the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Client;

unsafe internal partial class Module1
{
	[DebuggerStepThrough]
	internal static StatusChangedEventsRoot* CSAPluginCoreRemoteResolve_serverStatusChangedEvents_Allocate( StatusChangedEventsRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSAPluginCoreRemoteResolve_serverStatusChangedEvents_Free( StatusChangedEventsRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	/// <summary>
	/// Must follow _Allocate, which gives the slot its handle.
	/// </summary>
	[DebuggerStepThrough]
	internal static StatusChangedEventsRoot* CSAPluginCoreRemoteResolve_ServerStatusChangedEvents_set( StatusChangedEventsRoot* inst, Dictionary<TagReference, RemoteTagProxy.StatusChangedEventHandler> serverStatusChangedEvents )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = serverStatusChangedEvents;
		return inst;
	}

	internal static Dictionary<TagReference, RemoteTagProxy.StatusChangedEventHandler> CSAPluginCoreRemoteResolve_ServerStatusChangedEvents( StatusChangedEventsRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (Dictionary<TagReference, RemoteTagProxy.StatusChangedEventHandler>)gh.Target;
	}

	internal static Dictionary<TagReference, RemoteTagProxy.StatusChangedEventHandler> CSAPluginCoreRemoteResolve_serverStatusChangedEvents( StatusChangedEventsRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (Dictionary<TagReference, RemoteTagProxy.StatusChangedEventHandler>)gh.Target;
	}
}
