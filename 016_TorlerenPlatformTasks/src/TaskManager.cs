/*
 * Runs tasks from many named queues on a fixed pool of background worker threads. Enqueuing into
 * an idle queue adds that queue to a shared waiting list, and if no worker is active, one is woken
 * through the auto-reset event. A worker takes the queue at the head of the list and runs up to
 * one batch of its tasks. If that queue still has tasks, it goes back to the tail so queues take
 * turns. An optional manager thread wakes extra workers when the head queue has waited too long or
 * too many tasks are waiting. Dispose signals shutdown and joins every thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Tasks.Performance;

namespace Torleren.Platform.Tasks
{
	public class TaskManager : ITaskManager, ITaskManagerCounterInfo, IDisposable
	{
		private readonly int _maxThreads;
		private readonly int _executionBatchSize;
		private readonly int _waitSizeThreshold;
		private readonly int _waitTimeThreshold;
		private readonly int _waitMonitorPeriod;
		private readonly Thread _managerThread;
		private readonly Thread[] _taskThreads;
		/// <summary>
		/// Weak references, so registering a queue here does not keep it alive; collected entries
		/// are pruned in CreateQueue.
		/// </summary>
		private List<WeakReference> _taskQueues;
		/// <summary>
		/// Queues that have pending tasks and are waiting for a worker, in FIFO order; every access
		/// is under a lock on this object.
		/// </summary>
		private Queue<TaskQueue> _waitingQueues;
		private EventWaitHandle[] _events;
		/// <summary>
		/// Count of workers currently draining queues, changed with Interlocked in TaskThreadProc.
		/// </summary>
		private int _activeThreads;
		private TaskManagerCounters _counters;

		private static object _defaultSync = new object();
		private static volatile TaskManager _default;

		#region Constructors and Finalization

		public TaskManager(
			int maxThreads,
			int executionBatchSize,
			int waitSizeThreshold,
			int waitTimeThreshold,
			int waitMonitorPeriod)
		{
			_maxThreads = maxThreads;
			_executionBatchSize = executionBatchSize;
			_waitSizeThreshold = waitSizeThreshold;
			_waitTimeThreshold = waitTimeThreshold;
			_waitMonitorPeriod = waitMonitorPeriod;
			_taskQueues = new List<WeakReference>();
			_waitingQueues = new Queue<TaskQueue>();
			_events = new EventWaitHandle[2];
			_events[0] = new ManualResetEvent(false); // used to signal shutdown
			_events[1] = new AutoResetEvent(false); // used to wake task threads


			Thread t;
			// With one worker or a non-positive period there is no manager thread, so the wait
			// thresholds never wake extra workers.
			if (maxThreads > 1 && waitMonitorPeriod > 0)
			{
				t = new Thread(ManagerThreadProc);
				t.Name = TaskManagerName;
				t.IsBackground = true;
				t.Start();
				_managerThread = t;
			}

			// Threads are pushed #N down to #1, and ToArray on a stack returns pop order, so for 3
			// threads the array is #1, #2, #3.
			Stack<Thread> threadStack = new Stack<Thread>();
			for (int i = maxThreads; i > 0; i--)
			{
				t = new Thread(TaskThreadProc);
				t.Name = string.Format("Task Thread #{0}", i);
				t.IsBackground = true;
				threadStack.Push(t);
				t.Start();
			}
			_taskThreads = threadStack.ToArray();

			_counters = BaseCounters<TaskManagerCounters>.CreateInstance(
				string.Format("ProcID:{0} {1}", Process.GetCurrentProcess().Id, TaskManagerName));
		}

		/// <summary>
		/// Uses processor count plus one workers, batches of 100, a 100-task wait-size threshold, a
		/// 250 ms wait-time threshold and a 100 ms monitor period.
		/// </summary>
		public TaskManager()
			: this(BlockingTaskManager.ProcessorCountForThisProcess + 1, 100, 100, 250, 100)
		{
		}

		~TaskManager()
		{
			Dispose(false);
		}
		#endregion

		public static TaskManager Default
		{
			get
			{
				// Double-checked locking; the volatile field lets the unlocked first check see a
				// fully built instance.
				if (_default == null)
				{
					lock (_defaultSync)
					{
						if (_default == null)
						{
							_default = new TaskManager();
						}
					}
				}
				return _default;
			}
		}

		#region Object Overrides

		public override string ToString()
		{
			return string.Format("{0} [threads={1}, batch={2}, waitSize={3}, waitTime={4}, waitPeriod={5}]",
				TaskManagerName, _maxThreads, _executionBatchSize, _waitSizeThreshold, _waitTimeThreshold, _waitMonitorPeriod);
		}

		#endregion

		public ITaskQueue CreateQueue(string name)
		{
			ITaskQueue tq = new TaskQueue(this, name);
			lock (_taskQueues)
			{
				// Collected queues are dropped only here, so TaskQueueNames lists only queues
				// still alive.
				_taskQueues.RemoveAll(IsWeakReferenceClaimed);
				_taskQueues.Add(new WeakReference(tq, false));
			}
			return tq;
		}

		#region ITaskManager Interface Properties
		
		public string TaskManagerName
		{
			get { return "TaskManager"; }
		}

		public string[] TaskQueueNames
		{
			get
			{
				List<string> names = new List<string>();
				lock (_taskQueues)
				{
					foreach (WeakReference wr in _taskQueues)
					{
						ITaskQueue tq = wr.Target as ITaskQueue;
						if (tq != null)
						{
							names.Add(tq.Name);
						}
					}
				}

				return names.ToArray();
			}
		}

		public string[] TaskThreadNames
		{
			get
			{
				List<string> names = new List<string>();
				foreach (Thread t in _taskThreads)
				{
					names.Add(t.Name);
				}
				return names.ToArray();
			}
		}

		#endregion

		private static bool IsWeakReferenceClaimed(WeakReference weakReference)
		{
			return weakReference.Target == null;
		}

		#region Dispose Pattern

		private int _disposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only the first call does any work. A finalizer call only marks the instance
			// disposed.
			if (Interlocked.CompareExchange(ref _disposed, 1, 0) == 1)
			{
				// this instance has been disposed already.
				return;
			}

			if (disposing)
			{
				// Cleanup managed resources:

				// signal to the worker threads that they need to shutdown
				_events[0].Set();

				// wait for worker threads to shutdown
				if (_managerThread != null)
				{
					_managerThread.Join();
				}

				foreach (Thread t in _taskThreads)
				{
					t.Join();
				}

				_counters.ReleaseInstance();

				// Make sure if we're the default that we set to null
				lock (_defaultSync)
				{
					// Clears Default when it is this instance, so the next Default access builds a
					// fresh manager.
					if (_default == this)
						_default = null;
				}
			}
		}

		#endregion

		#region Overridable Methods

		/// <summary>
		/// If the previous queue still has tasks, it stays current unless another queue is waiting.
		/// In that case the waiting head is taken and the previous queue goes to the tail. Returns
		/// null only when the previous queue is empty or absent and none are waiting.
		/// </summary>
		protected virtual TaskQueue GetNextScheduledQueue(TaskQueue previousQueue)
		{
			TaskQueue next = null;
			bool rescheduled = false;
			if (previousQueue != null)
			{
				rescheduled = previousQueue.CheckForReschedule();
				if (rescheduled)
				{
					next = previousQueue;
				}
			}

			lock (_waitingQueues)
			{
				if (_waitingQueues.Count > 0)
				{
					next = _waitingQueues.Dequeue();

					if (rescheduled)
					{
						AddToWaitingQueue(previousQueue);
					}
				}
			}

			return next;
		}

		protected virtual void ExecuteTask(ITask task, bool shouldLogTaskExecution)
		{
			task.Execute();
			if (shouldLogTaskExecution)
			{
				Torleren.Platform.Logging.Logger.Write("Task executed", task.ToString(),
							30, System.Diagnostics.TraceEventType.Verbose, Tasks.TasksLoggingCategories.TaskFramework);
			}
		}

		#endregion

		#region Private Methods

		private void WakeTaskThread()
		{
			_events[1].Set();
		}

		private bool WaitForMonitorPeriod()
		{
			// True when the period elapsed without the shutdown event being set.
			return !_events[0].WaitOne(_waitMonitorPeriod, false);
		}

		private bool WaitForPendingTasks()
		{
			WaitHandle[] handles = _events;
			// The shutdown event is manual-reset and stays set, and WaitAny reports the lowest
			// signaled index, so after shutdown every worker gets 0 and exits.
			int result = WaitHandle.WaitAny(handles);
			return result == 1;
		}

		/// <summary>
		/// Caller must hold the _waitingQueues lock; restarting the clock makes WaitTime measure
		/// time since joining the list.
		/// </summary>
		private void AddToWaitingQueue(TaskQueue taskQueue)
		{
			taskQueue.ResetWaitTime();
			_waitingQueues.Enqueue(taskQueue);
		}

		private int GetWaitingTaskCount()
		{
			int count = 0;
			foreach (TaskQueue tq in _waitingQueues)
			{
				count += tq.Count;
			}
			return count;
		}

		private void ScheduleQueue(TaskQueue taskQueue)
		{
			lock (_waitingQueues)
			{
				AddToWaitingQueue(taskQueue);
			}

			// Atomic read. A worker is woken only when none is active; otherwise an active worker,
			// the idle check in TaskThreadProc or the manager thread picks the queue up.
			if (Interlocked.CompareExchange(ref _activeThreads, 0, 0) == 0)
			{
				_counters.IncrementFirstThreadWoken();
				WakeTaskThread();
			}
		}


		#endregion

		#region Threads

		private void ManagerThreadProc()
		{
			do
			{
				// Every monitor period, while not all workers are active, wakes one more worker if
				// the head queue has waited at least the time threshold or the waiting queues hold
				// at least the size threshold of tasks in total.
				if (_activeThreads < _maxThreads)
				{
					lock (_waitingQueues)
					{
						if (_waitingQueues.Count > 0)
						{
							if (_waitingQueues.Peek().WaitTime >= _waitTimeThreshold)
							{
								_counters.IncrementWaitTimeExceeded();

								// the queue at the head has been waiting longer than the threshold
								WakeTaskThread();
							}
							else if (GetWaitingTaskCount() >= _waitSizeThreshold)
							{
								_counters.IncrementWaitSizeExceeded();

								// the number of waiting tasks is greater than the threshold
								WakeTaskThread();
							}
						}
					}
				}
			} while (WaitForMonitorPeriod());
		}

		private void TaskThreadProc()
		{
			TaskThreadCounters counters = BaseCounters<TaskThreadCounters>.CreateInstance(
				string.Format("ProcID:{0} {1}", Process.GetCurrentProcess().Id, Thread.CurrentThread.Name));
			TaskQueue tq = null;
			List<ITask> tasks = new List<ITask>(_executionBatchSize);
			int numTasksDequeued;

			// Read once per worker at start, so later logging configuration changes are not seen
			// by running workers.
			bool shouldLogTaskExecution = Torleren.Platform.Logging.Logger.ShouldLog(30, System.Diagnostics.TraceEventType.Verbose, Tasks.TasksLoggingCategories.TaskFramework);
			do
			{
				Interlocked.Increment(ref _activeThreads);
				while ((tq = GetNextScheduledQueue(tq)) != null)
				{
					// Takes at most one batch. For example, with 250 tasks and a batch of 100, 100
					// run now and the queue, still non-idle, is rescheduled.
					numTasksDequeued = tq.Dequeue(ref tasks, _executionBatchSize);
					TaskDebug.ExecutingTaskQueue = tq;
					for (int i = 0; i < numTasksDequeued; i++)
					{
						ExecuteTask(tasks[i], shouldLogTaskExecution);
					}
					TaskDebug.ExecutingTaskQueue = null;
					tasks.Clear();
					counters.IncrementTasksExecuted(numTasksDequeued);
				}
				counters.IncrementTransitionsToIdle();
				Interlocked.Decrement(ref _activeThreads);
				// A queue scheduled while this worker still counted as active woke no worker.
				lock (_waitingQueues)
				{
					// The auto-reset event stays set until a waiter takes it, so this worker's own
					// next wait may consume it and drain the queue itself.
					if (_waitingQueues.Count > 0)
					{
						WakeTaskThread();
					}
				}
			} while (WaitForPendingTasks());
			counters.ReleaseInstance();
		}

		#endregion

		#region TaskQueue Class

		protected class TaskQueue : BaseTaskQueue
		{
			private TaskManager _taskManager;
			private Queue<ITask> _queue;
			/// <summary>
			/// True while the queue is neither on the waiting list nor being drained; scheduling
			/// happens only on the idle-to-busy change, so a busy queue is not added again.
			/// </summary>
			private bool _idle;
			private DateTime _waitTimeStart;
			private TaskQueueCounters _counters;

			public TaskQueue(TaskManager taskManager, string name)
				: base(name, "TQ")
			{
				_taskManager = taskManager;
				_queue = new Queue<ITask>();
				_idle = true;
				_counters = BaseCounters<TaskQueueCounters>.CreateInstance(
					string.Format("ProcID:{0} {1}", Process.GetCurrentProcess().Id, this));
			}

			public int Count
			{
				get
				{
					lock (_queue)
					{
						return _queue.Count;
					}
				}
			}

			/// <summary>
			/// Milliseconds since ResetWaitTime, that is since the queue last joined the waiting
			/// list.
			/// </summary>
			public int WaitTime
			{
				get
				{
					TimeSpan wait = DateTime.UtcNow.Subtract(_waitTimeStart);
					return (int)(wait.TotalMilliseconds);
				}
			}

			public void ResetWaitTime()
			{
				_waitTimeStart = DateTime.UtcNow;
			}

			public int Dequeue(ref List<ITask> taskList, int numTasks)
			{
				lock (_queue)
				{
					numTasks = Math.Min(_queue.Count, numTasks);
					for (int i = 0; i < numTasks; i++)
					{
						taskList.Add(_queue.Dequeue());
					}
				}
				// The worker clears the list after each batch, so this count equals the number of
				// tasks just added.
				return taskList.Count;
			}

			/// <summary>
			/// Called by the worker after a batch. Marking an empty queue idle makes the next
			/// Enqueue schedule it again; a true result means the queue must be run again.
			/// </summary>
			public bool CheckForReschedule()
			{
				lock (_queue)
				{
					if (_queue.Count == 0)
					{
						_idle = true;
					}
					return !_idle;
				}
			}

			public override void Enqueue(ITask task)
			{
				bool schedule = false;
				task.TaskQueue = this;
				lock (_queue)
				{
					_queue.Enqueue(task);

					if (_idle)
					{
						schedule = true;
						_idle = false;
					}
				}

				if (schedule)
				{
					// Called outside the queue lock, so ScheduleQueue takes only the waiting-list
					// lock.
					_taskManager.ScheduleQueue(this);
				}
				_counters.IncrementTasksEnqueued();
			}
		}

		#endregion

	}
}
