/*
 * Exposes a kernel task and its semaphore queue as a managed task queue. Initialise returns an
 * instance only when construction set the initialised flag. Live instances sit in a static map
 * keyed by kernel task handle, so GetInstance can find them. Enqueue keeps each task alive through
 * a GCHandle held in an unmanaged control block and posts that block to the kernel queue. Release
 * drops the map entry and disposes, which ends the kernel task.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.Runtime.InteropServices;

using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;


namespace Torleren.PelnoVik.Kernel


{

	public partial class KernelTaskQueue : ITaskQueue, IDisposable
	{
		public static KernelTaskQueue Initialise(string name)
		{
			KernelTaskQueue instance;


			// create task queue instance
			instance = new KernelTaskQueue(name);

			// A failed construction is released at once, so callers get null and must check for
			// it.
			if (true == instance._bInitialised)
			{
				return instance;
			}
			else
			{
				// clear out task queue instance


				Release(instance);
				return null;
			}
		}



		public static void Release(KernelTaskQueue instance)
		{
			if (null != instance)
			{
				Logger.Write("KernelTaskQueue - Releasing " + instance.Name, 0, TraceEventType.Information, "TaskFramework");
				// The entry is removed before Dispose, so GetInstance stops returning an instance
				// whose kernel task is ending.
				_instances.Remove(instance._hKerUsrTask);
				instance.Dispose();
				Logger.Write("KernelTaskQueue - Released " + instance.Name, 0, TraceEventType.Information, "TaskFramework");
			}
		}

		public static KernelTaskQueue GetInstance(short hTask)
		{
			KernelTaskQueue instance = null;

			// An unknown handle is logged as an error and yields null.
			if (!_instances.TryGetValue(hTask, out instance))
			{
				Logger.Write("KernelTaskQueue: can't find the instance which created the kernel task " + hTask, 0, TraceEventType.Error, "TaskFramework");
			}

			return instance;
		}


		public virtual unsafe void Enqueue(ITask task)
		{
			// If the queue is not initialised, the task is dropped without any error.
			if (true == _bInitialised)
			{
				task.TaskQueue = this;

				// create wrapped task
				TCB* pTask = (TCB*)Marshal.AllocHGlobal(sizeof(TCB));
				// The GCHandle keeps the task reachable while only the unmanaged block refers to
				// it.
				pTask->_pWrapped = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(task));

				// initialise kernel queue entry
				pTask->rw = 4675;
				pTask->hdl = -1;
				pTask->icall = 0;
				pTask->idata = 0;
				SemaphoreQueWrite(_hKerUsrQueue, (void*)pTask);
			}
		}




        public virtual unsafe void Execute(ITask task)
        {
            KerBackDoorEnqueueAndWaitCompleted(task);
        }

		public string Name
		{
			get { return _name; }
		}

		private static void KerBackDoorEnqueueAndWaitCompleted(ITask task)
		{
			_backDoorCompleted = true;
		}

		#region IDisposable implementation
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				KernelTaskEnd();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		private static IDictionary<short, KernelTaskQueue> _instances
			= new Dictionary<short, KernelTaskQueue>();

		private short _hKerUsrTask;
		private short _hKerUsrQueue;
		private string _name;
		private bool _bInitialised;
		private unsafe TCB* _pKerUsrTask;
		private static volatile bool _backDoorCompleted = false;
		private static bool _backDoorInProgress = false;
	}
}
