/*
 * Base for listeners whose startup and shutdown run as tasks on the listener's queue. The public
 * Startup and Shutdown each wrap the matching protected abstract overload in a new Task.
 * Subclasses report accepted connections through OnAccepted, which raises Accepted.
 */
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
	public abstract class TransportListener : ITransportListener
	{
		public event AcceptedEventHandler Accepted;

		private ITaskQueue _taskQueue;
		private ConnectionState _state;
		private ITaskManager _taskManager;

		protected abstract void Startup(Task startupTask);

		protected abstract void Shutdown(Task shutdownTask);

		protected TransportListener(ITaskQueue taskQueue, ITaskManager taskManager)
		{
			_taskQueue = taskQueue;
			_taskManager = taskManager;
		}

		public ITaskQueue TaskQueue
		{
			get { return _taskQueue; }
		}

		public ITask Startup()
		{
			return new Task(_taskQueue, new TaskMethod(Startup));
		}

		public ITask Shutdown()
		{
			return new Task(_taskQueue, new TaskMethod(Shutdown));
		}

		protected ConnectionState State
		{
			get { return _state; }
			set { _state = value; }
		}

		protected ITaskManager TaskManager
		{
			get
			{
				if ( _taskManager == null )
				{
					// If the constructor received a null task manager, the default manager is
					// returned on every read.
					return Torleren.Platform.Tasks.TaskManager.Default;
				}
				return _taskManager;
			}
		}

		protected virtual void OnAccepted(ITransport server)
		{
			// The event is copied to a local first, so a handler removed between the null check
			// and the call cannot lead to a null invocation.
			AcceptedEventHandler handler = Accepted;
			if ( handler != null )
			{
				handler(server);
			}
		}
	}
}
