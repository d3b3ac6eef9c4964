/*
 * Wraps a client to build tag references through tasks on the client's task queue, and relays its
 * IO server state changes onto a separate callback queue. The constructor subscribes to the
 * client's event and the finalizer unsubscribes.
 */
using System;
using System.Linq;
using Torleren.Platform.PSI.Client.Interfaces;
using Torleren.Platform.Tasks;
using Torleren.Platform.Instrumentation.PerformanceCounters;

namespace Torleren.Platform.PSI.Client
{
	public class ClientProxy : IClientProxy
	{
		private readonly ClientBase _client;
		private readonly ITaskQueue _callbackTaskQueue;
		public event ClientIOStateChangedHandler IOStateChanged;

		public ClientProxy( IClient client, ITaskQueue callbackTaskQueue )
		{
			_client = client as ClientBase;
			_callbackTaskQueue = callbackTaskQueue;

			if( _client != null )
			{
				_client.IOStateChanged += HandleClientIOStateChangedEvent;
			}
		}

		~ClientProxy()
		{
			if( _client != null )
			{
				_client.IOStateChanged -= HandleClientIOStateChangedEvent;
			}
		}

		public IClient GetClient()
		{
			return _client;
		}

		public Task<TagReference> CreateTagReferenceFromTagName( string tagName )
		{
			var task = new Task<TagReference>( _client.TaskQueue, myTask =>
			{
				TagReference reference = null;

				// Splits at the first dot only, so "Plant.Area.Tag" gives "Plant" and "Area.Tag".
				var splitTag = tagName.Split( ".".ToCharArray(), 2 );
				if( splitTag.Length > 1 )
				{
					// The cluster match ignores case; the reference takes the cluster's own
					// spelling of the name.
					foreach( var cluster in _client.Clusters.Where( cluster => string.Equals( splitTag[ 0 ], cluster.Name, StringComparison.OrdinalIgnoreCase ) ) )
					{
						reference = new TagReference( cluster.Name, splitTag[ 1 ] );
						break;
					}
				}

				// With no dot or no matching cluster, the whole name is kept unchanged.
				if( reference == null )
				{
					reference = new TagReference( tagName );
				}

				myTask.Prop1 = reference;
			} );

			return task;
		}

		private void HandleClientIOStateChangedEvent( string ioServerName, IOServerStateChange stateChange )
		{
			// Subscribers run on the callback queue, not on the thread raising the client's event.
			var task = new Task( _callbackTaskQueue, myTask =>
			{
				var handler = IOStateChanged;
				if( handler != null )
				{
					handler( ioServerName, stateChange );
				}
			} );

			task.Enqueue();
		}
	}
}
