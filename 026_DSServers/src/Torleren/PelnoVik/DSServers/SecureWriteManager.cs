/*
 * Holds back tag writes from sessions that are not yet authenticated when security checking is on.
 * Each registered session gets a FIFO queue. A running total across all queues starts and stops a
 * shared timer. The timer's handler runs the queued writes of sessions that have since
 * authenticated and completes timed-out writes with NoPermission. Sessions must be registered
 * before they write and unregistered before disposal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Torleren.PelnoVik.PlatformTran;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.PelnoVik.DSServers
{
	public class SecureWriteManager : Torleren.Platform.PSI.Server.Interfaces.ISecureWriteManager, IDisposable
	{
		/// <summary>
		/// This is a struct, but it holds a reference to its queue, so a copy read from the
		/// dictionary still enqueues into the session's stored queue.
		/// </summary>
		private struct SessionWrites
		{
			private PlatformSessionProxyServer _sessionProxy;

			private Queue<SecureWriteTask> _pendingSecureWrites;

			public PlatformSessionProxyServer SessionProxy => this._sessionProxy;

			public Queue<SecureWriteTask> PendingSecureWrites => this._pendingSecureWrites;

			public SessionWrites(PlatformSessionProxyServer sessionProxy)
			{
				this._sessionProxy = sessionProxy;
				this._pendingSecureWrites = new Queue<SecureWriteTask>();
			}
		}

		private bool _securityCheck;

		private int _totalPendingWrites;

		private TimerTask _pendingSecureWritesTimer;

		private ITaskQueue _taskQueue;

		private IDictionary<ISession, SessionWrites> _sessionWritesMap;

		private void ReleaseResources()
		{
			this.dispose(true);
			GC.SuppressFinalize(this);
		}

		private void ReleaseOnFinalize()
		{
			this.dispose(false);
		}

		public SecureWriteManager(ITaskQueue _taskQueue, [MarshalAs(UnmanagedType.U1)] bool securityCheck)
		{
			this._securityCheck = securityCheck;
			this._taskQueue = _taskQueue;
			this._sessionWritesMap = new Dictionary<ISession, SessionWrites>();
			this._pendingSecureWritesTimer = new TimerTask(this._taskQueue, ProcessPendingWrites);
			this._totalPendingWrites = 0;
		}

		public void PerformSecureWrite(SecureWriteTask secureWriteTask)
		{
			if (!this._securityCheck)
			{
				secureWriteTask.Execute();
				return;
			}
			ISession session = secureWriteTask.OriginalTask.Prop1.Session;
			if (!this._sessionWritesMap.ContainsKey(session))
			{
				throw new InvalidOperationException("Session not registered for secure writes.");
			}
			Queue<SecureWriteTask> pendingSecureWrites = this._sessionWritesMap[session].PendingSecureWrites;
			// An empty queue with an authenticated session runs the write at once. A non-empty
			// queue takes the write at its end even if the session is now authenticated, so
			// earlier writes still run first.
			if (pendingSecureWrites.Count == 0)
			{
				if (((PlatformSessionProxy)this._sessionWritesMap[session].SessionProxy).Authenticated())
				{
					secureWriteTask.Execute();
					return;
				}
				// Only the first write queued overall starts the timer. When this queue is already
				// non-empty, the total is above zero and the timer is already running.
				if (this._totalPendingWrites == 0)
				{
					this._pendingSecureWritesTimer.Start(250);
				}
				pendingSecureWrites.Enqueue(secureWriteTask);
				this._totalPendingWrites++;
			}
			else
			{
				pendingSecureWrites.Enqueue(secureWriteTask);
				this._totalPendingWrites++;
			}
		}

		public void RegisterSessionProxy(PlatformSessionProxyServer sessionProxy)
		{
			// A repeated registration of the same session is ignored, and the first proxy is kept.
			if (!this._sessionWritesMap.ContainsKey(((SessionProxy)sessionProxy).Session))
			{
				SessionWrites value = new SessionWrites(sessionProxy);
				this._sessionWritesMap.Add(((SessionProxy)sessionProxy).Session, value);
			}
		}

		public void UnregisterSessionProxy(PlatformSessionProxyServer sessionProxy)
		{
			// The indexer throws KeyNotFoundException for a session that was never registered.
			// This session's queued writes are subtracted from the total and dropped without being
			// run or completed. For example, a total of 5 with 2 queued here leaves 3, and the
			// timer keeps running.
			SessionWrites sessionWrites = this._sessionWritesMap[((SessionProxy)sessionProxy).Session];
			int remaining = (this._totalPendingWrites -= sessionWrites.PendingSecureWrites.Count);
			if (remaining == 0)
			{
				this._pendingSecureWritesTimer.Stop();
			}
			this._sessionWritesMap.Remove(((SessionProxy)sessionProxy).Session);
		}

		private void ProcessPendingWrites(Task timerTask)
		{
			// One timestamp is taken per pass, so every write checked in this pass is compared
			// with the same time.
			Timestamp timestamp = (Timestamp)DateTime.UtcNow.ToFileTime();
			IEnumerator<SessionWrites> enumerator = this._sessionWritesMap.Values.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					SessionWrites current = enumerator.Current;
					Queue<SecureWriteTask> pendingSecureWrites = current.PendingSecureWrites;
					if (((PlatformSessionProxy)current.SessionProxy).Authenticated())
					{
						while (pendingSecureWrites.Count > 0)
						{
							SecureWriteTask secureWriteTask = pendingSecureWrites.Dequeue();
							this._totalPendingWrites--;
							secureWriteTask.Execute();
						}
					}
					// Only the head of each queue is tested, so the first write that has not timed
					// out ends the scan for that session.
					while (pendingSecureWrites.Count > 0)
					{
						SecureWriteTask secureWriteTask = pendingSecureWrites.Peek();
						if (!secureWriteTask.TimedOut(timestamp))
						{
							break;
						}
						this._totalPendingWrites--;
						pendingSecureWrites.Dequeue();
						Task<WriteTagData, TagWriteStatus> originalTask = secureWriteTask.OriginalTask;
						// The status carries the write's own LogWrites flag.
						TagWriteStatus prop = new TagWriteStatus(OperationStatus.NoPermission, null, secureWriteTask.LogWrites);
						originalTask.Prop2 = prop;
						originalTask.Complete();
					}
				}
			}
			finally
			{
				((IDisposable)enumerator)?.Dispose();
			}
			if (this._totalPendingWrites == 0)
			{
				this._pendingSecureWritesTimer.Stop();
			}
		}

		private void dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Debug.Assert runs only in debug builds, so disposal still goes ahead with sessions
			// registered.
			Debug.Assert(this._sessionWritesMap.Count == 0, this._sessionWritesMap.Count + " session proxies have not been unregistered.");
			if (disposing)
			{
				this._pendingSecureWritesTimer.Stop();
				((IDisposable)this._pendingSecureWritesTimer)?.Dispose();
				this._pendingSecureWritesTimer = null;
			}
		}

		/// <summary>
		/// The true path goes through ReleaseResources, which also suppresses finalization. On the
		/// false path, dispose(false) only runs the assertion and releases nothing.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseResources();
				return;
			}
			this.ReleaseOnFinalize();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
