using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.Kernel
{
	/// <summary>
	/// The kernel half of the queue: each KernelTaskQueue owns a kernel task and its semaphore
	/// queue (native kernel, PelnoVikKernel.dll); the kernel task takes the posted task control
	/// blocks off the queue in order and runs their tasks on its own thread.
	/// </summary>
	public partial class KernelTaskQueue
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void KernelTaskProcedure(short hTask);

		[DllImport("PelnoVikKernel.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern short KerTaskNew(string name, KernelTaskProcedure proc);

		[DllImport("PelnoVikKernel.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern short KerTaskSelf();

		[DllImport("PelnoVikKernel.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void KerTaskJoin(short hTask);

		[DllImport("PelnoVikKernel.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern short SemaphoreQueNew(string name);

		[DllImport("PelnoVikKernel.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe int SemaphoreQueWrite(short hQue, void* pEntry);

		[DllImport("PelnoVikKernel.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void* SemaphoreQueRead(short hQue, int timeoutMs);

		[DllImport("PelnoVikKernel.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SemaphoreQueFree(short hQue);

		// Kept here so that the kernel's pointer to it stays valid.
		private static readonly KernelTaskProcedure _kernelTaskProc = KernelTaskProc;

		public unsafe KernelTaskQueue(string name)
		{
			_name = name;
			_hKerUsrTask = -1;
			_pKerUsrTask = (TCB*)Marshal.AllocHGlobal(sizeof(TCB));
			_pKerUsrTask->_pWrapped = null;
			lock (_instances)
			{
				_hKerUsrQueue = SemaphoreQueNew(name);
				if (_hKerUsrQueue >= 0)
				{
					_hKerUsrTask = KerTaskNew(name, _kernelTaskProc);
				}
				if (_hKerUsrTask >= 0)
				{
					_pKerUsrTask->hdl = _hKerUsrTask;
					_instances[_hKerUsrTask] = this;
					_bInitialised = true;
				}
			}
		}

		/// <summary>
		/// Enqueues the task and returns once it has completed. While it waits on the queue's
		/// kernel task, that task goes on running the entries posted to this queue, so a task
		/// that calls back into the kernel does not dead-lock. With logWait the wait is logged.
		/// </summary>
		public unsafe void KerBackDoorEnqueueAndWait(ITask task, bool logWait)
		{
			if (_backDoorInProgress)
			{
				throw new InvalidOperationException("KernelTaskQueue: a back door wait is already in progress.");
			}
			_backDoorInProgress = true;
			_backDoorCompleted = false;
			try
			{
				if (logWait)
				{
					Logger.Write("KernelTaskQueue " + Name + " - waiting for " + task, 0, TraceEventType.Verbose, "TaskFramework");
				}
				task.Completed.Register(this, Execute, true);
				task.Enqueue();
				bool onKernelTask = KerTaskSelf() == _hKerUsrTask;
				while (!_backDoorCompleted)
				{
					if (!onKernelTask)
					{
						Thread.Sleep(1);
					}
					else if (!RunNext(10))
					{
						// The end of the kernel task is left for its procedure.
						SemaphoreQueWrite(_hKerUsrQueue, _pKerUsrTask);
						break;
					}
				}
				if (logWait)
				{
					Logger.Write("KernelTaskQueue " + Name + " - completed " + task, 0, TraceEventType.Verbose, "TaskFramework");
				}
			}
			finally
			{
				_backDoorInProgress = false;
			}
		}

		private static void KernelTaskProc(short hTask)
		{
			KernelTaskQueue queue;
			lock (_instances)
			{
				queue = GetInstance(hTask);
			}
			if (queue != null)
			{
				queue.Run();
			}
		}

		private unsafe void Run()
		{
			while (RunNext(-1))
			{
			}
			// Entries left behind the end are dropped unrun.
			void* pEntry;
			while ((pEntry = SemaphoreQueRead(_hKerUsrQueue, 0)) != null)
			{
				TakeTask((TCB*)pEntry);
			}
			SemaphoreQueFree(_hKerUsrQueue);
			Marshal.FreeHGlobal((IntPtr)_pKerUsrTask);
		}

		/// <summary>
		/// Runs the next entry of the kernel queue; false when it was the end of the kernel task.
		/// </summary>
		private unsafe bool RunNext(int timeoutMs)
		{
			TCB* pTask = (TCB*)SemaphoreQueRead(_hKerUsrQueue, timeoutMs);
			if (pTask == _pKerUsrTask)
			{
				return false;
			}
			if (pTask != null)
			{
				TakeTask(pTask).Execute();
			}
			return true;
		}

		private static unsafe ITask TakeTask(TCB* pTask)
		{
			GCHandle handle = GCHandle.FromIntPtr((IntPtr)pTask->_pWrapped);
			ITask task = (ITask)handle.Target;
			handle.Free();
			Marshal.FreeHGlobal((IntPtr)pTask);
			return task;
		}

		private unsafe void KernelTaskEnd()
		{
			if (_hKerUsrTask < 0)
			{
				if (_hKerUsrQueue >= 0)
				{
					SemaphoreQueFree(_hKerUsrQueue);
				}
				Marshal.FreeHGlobal((IntPtr)_pKerUsrTask);
			}
			else if (_bInitialised)
			{
				_bInitialised = false;
				SemaphoreQueWrite(_hKerUsrQueue, _pKerUsrTask);
				KerTaskJoin(_hKerUsrTask);
			}
		}
	}
}
