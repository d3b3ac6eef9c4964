/*
 * Wraps a remote INotifyDiagnostics and keeps its own list of trace subscriptions so that they
 * outlast a reconnection. Connect first lets the base class attach the new server object, then
 * registers each stored subscription on it again. Each subscription is registered through a
 * delegate to its EventHandlerWrapper, so the server calls back into the long-lived
 * ServerDiagnosticsSubscription rather than into the caller's handler directly. Subscribe,
 * Unsubscribe and ChangeTraceLevel all make the remote call before changing the list, so a
 * transport failure leaves the local state as it was.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting
{
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public sealed class RemoteServerDiagnostics : RemoteObject, INotifyDiagnostics
	{
		/// <summary>
		/// Holds at most one ServerDiagnosticsSubscription per handler, because Subscribe rejects
		/// duplicates; resubscribe replays this list after each Connect.
		/// </summary>
		private ArrayList subscriptions = new ArrayList();
		
		/// <summary>
		/// Gets the underlying <see cref="INotifyDiagnostics"/> object.
		/// </summary>
		private INotifyDiagnostics serverDiagnostics
		{
			// Read from RemoteServerObject on every use, so after Connect the calls go to the
			// newly attached server object.
			get { return (INotifyDiagnostics)RemoteServerObject; }
		}

		/// <summary>
		/// Connects to the backend server diagnostics and re-establishes the existing subscriptions.
		/// </summary>
		/// <param name="remoteServer">The server to wrap.</param>
		public override void Connect(object remoteServer)
		{
			base.Connect (remoteServer);
			// If one re-registration throws, the exception leaves Connect and the subscriptions
			// after it in the list are not registered.
			resubscribe();
		}

		private void subscribe(ServerDiagnosticsSubscription subscription)
		{
			try
			{
				serverDiagnostics.Subscribe(new MessageReceivedEventHandler(subscription.EventHandlerWrapper), subscription.TraceLevel);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverDiagnostics.GetType().FullName, "Subscribe", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverDiagnostics.GetType().FullName, "Subscribe", e);
			}
		}

		private void resubscribe()
		{
			foreach (ServerDiagnosticsSubscription subscription in subscriptions)
			{
				subscribe(subscription);
			}
		}

		private int findIndexOfSubscription(MessageReceivedEventHandler eventHandler)
		{
			for (int subscriptionIndex = 0; subscriptionIndex < subscriptions.Count; subscriptionIndex++)
			{
				ServerDiagnosticsSubscription subscription = (ServerDiagnosticsSubscription)subscriptions[subscriptionIndex];
				// Uses delegate equality, so a separate delegate instance bound to the same target
				// and method is found as the same handler.
				if (subscription.EventHandler == eventHandler)
				{
					return subscriptionIndex;
				}
			}
			return -1;
		}

		#region INotifyDiagnostics Members
		///<exclude from="API"/>
		public void Subscribe(MessageReceivedEventHandler handler, System.Diagnostics.TraceLevel traceLevel)
		{
			#region Input Validation
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			ArgumentCheck.IsEnumDefined((int)traceLevel, "traceLevel", typeof(System.Diagnostics.TraceLevel));
			#endregion

			CheckConnected();
			if (findIndexOfSubscription(handler) != -1)
			{
				throw new ArgumentException("The specified handler has already been subscribed.", "handler");
			}

			// The remote subscribe runs before Add, so if it throws, the handler is not recorded
			// and can be subscribed again later.
			ServerDiagnosticsSubscription item = new ServerDiagnosticsSubscription(handler, traceLevel);
			subscribe(item);
			subscriptions.Add(item);
		}
		
		///<exclude from="API"/>
		public void Unsubscribe (MessageReceivedEventHandler handler) 
		{
			#region Input Validation
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			#endregion

			CheckConnected();
			int subscriptionIndex = findIndexOfSubscription(handler);
			// A handler that was never subscribed is ignored without error, unlike in
			// ChangeTraceLevel, which throws.
			if (subscriptionIndex != -1)
			{
				ServerDiagnosticsSubscription serverSubscription = (ServerDiagnosticsSubscription)subscriptions[subscriptionIndex];
				try
				{
					// A fresh delegate over the same subscription object and wrapper method is
					// passed; by delegate equality it equals the one given at Subscribe time.
					serverDiagnostics.Unsubscribe(new MessageReceivedEventHandler(serverSubscription.EventHandlerWrapper));
				}
				catch (System.Net.Sockets.SocketException e)
				{
					throw ProcessConnectionError(serverDiagnostics.GetType().FullName, "Unsubscribe", e);
				}
				catch (System.Net.WebException e)
				{
					throw ProcessConnectionError(serverDiagnostics.GetType().FullName, "Unsubscribe", e);
				}
				subscriptions.RemoveAt(subscriptionIndex);
			}
		}
		
		///<exclude from="API"/>
		public void ChangeTraceLevel(MessageReceivedEventHandler handler, System.Diagnostics.TraceLevel traceLevel)
		{
			#region Input Validation
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			ArgumentCheck.IsEnumDefined((int)traceLevel, "traceLevel", typeof(System.Diagnostics.TraceLevel));
			#endregion

			CheckConnected();
			int subscriptionIndex = findIndexOfSubscription(handler);
			if (subscriptionIndex == -1)
			{
				throw new ArgumentException("The specified handler is not subscribed.", "handler");
			}

			ServerDiagnosticsSubscription item = (ServerDiagnosticsSubscription)subscriptions[subscriptionIndex];
			try
			{
				serverDiagnostics.ChangeTraceLevel(new MessageReceivedEventHandler(item.EventHandlerWrapper), traceLevel);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverDiagnostics.GetType().FullName, "ChangeTraceLevel", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverDiagnostics.GetType().FullName, "ChangeTraceLevel", e);
			}
			// The new level is stored only after the server accepts it, so a later Connect
			// re-subscribes with that level.
			item.TraceLevel = traceLevel;
		}
		#endregion
	}
}
