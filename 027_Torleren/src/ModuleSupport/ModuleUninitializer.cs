/*
 * Keeps one process-wide stack of EventHandler callbacks and runs them when the current AppDomain
 * unloads or the process exits. The static constructor builds the single instance, and that
 * instance's constructor subscribes SingletonDomainUnload to both events. AddHandler pushes each
 * handler under a shared lock after preparing its delegate. Enumerating a Stack yields the newest
 * item first, so handlers run in reverse order of registration.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace ModuleSupport
{
	internal class ModuleUninitializer : Stack
	{
		static object @lock = new object();
		internal static readonly ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			var lockTaken = false;
			// lockTaken becomes true only once the lock is held, so the finally exits only a lock
			// that was actually taken.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(@lock);
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler eventHandler = SingletonDomainUnload;
			AppDomain.CurrentDomain.DomainUnload += eventHandler;
			AppDomain.CurrentDomain.ProcessExit += eventHandler;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			var lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				// Each handler gets the event's own source and arguments, and holding the same
				// lock stops other threads' AddHandler calls from pushing while the stack is being
				// enumerated.
				foreach (EventHandler item in this)
					item(source, arguments);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(@lock);
			}
		}
	}
}
