using System;
using System.Net.Sockets;
using System.Net;
using System.Collections;

using Torleren.Vellelia.Data;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Represents a remote server object that publishes methods and data.
	/// </summary>
	public sealed class RemoteServerItem : RemoteObject, IServerItem
	{
		#region Fields

		/// <summary>
		/// Holds only subscriptions that the remote side accepted. Connect replays them, a failed
		/// replay drops them, and Unsubscribe removes them.
		/// </summary>
		private ArrayList subscriptions = new ArrayList();

		#endregion

		#region Events

		/// <summary>
		/// Occurs when a subscription to a remote server object event is revoked.
		/// </summary>
		public ItemResubscriptionFailedEventHandler ResubscriptionFailed;

		#endregion
		
		#region Properties

		/// <summary>
		/// Reads RemoteServerObject on every access instead of caching it, so each call uses
		/// whatever object the base class holds at that moment.
		/// </summary>
		private IServerItem serverItem
		{
			get
			{
				return (IServerItem) this.RemoteServerObject;
			}
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// Connect the remote client object to the remote server object.
		/// </summary>
		/// <param name="remoteServer">The .NET Remoting URI for the remote server proxy.</param>
		/// <remarks>This should only be called from <see cref="Torleren.Vellelia.Runtime.Remoting.RemotingProxy"/>.</remarks> 
		public override void Connect(object remoteServer)
		{
			// call connect on base class so we can connect to the remote server we're proxying for
			base.Connect(remoteServer);			
			// We need to subscribe to our events again
			resubscribe();
		}
		
		/// <summary>
		/// Registers a new EventHandler over subscription.EventHandlerWrapper, not the caller's
		/// handler. Unsubscribe builds the same kind of delegate so the remote side can match it on
		/// removal.
		/// </summary>
		private void subscribe(ServerItemSubscription subscription)
		{
			try
			{
				serverItem.Subscribe(subscription.ItemID, subscription.EventName, 
										new System.EventHandler(subscription.EventHandlerWrapper));
			}
			catch (SocketException se)
			{
				// Only socket and web failures are translated here. Any other exception from the
				// remote Subscribe reaches the caller unchanged.
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Subscribe", se);
			}
			catch (WebException webex)
			{
    			throw ProcessConnectionError(this.serverItem.GetType().FullName, "Subscribe", webex);
			}			
		}
		
		/// <summary>
		/// Replays every stored subscription after a reconnect. A failure never escapes, so Connect
		/// does not throw because of it. The failed entry is dropped and ResubscriptionFailed is
		/// raised instead.
		/// </summary>
		private void resubscribe()
		{
			int current = 0;
			
			while (current < subscriptions.Count)
			{
				ServerItemSubscription subscription = (ServerItemSubscription) subscriptions[current];
				
				try
				{
					subscribe(subscription);
					// The index advances only on success, because RemoveAt shifts the next entry
					// into the current slot. Example: with three entries where the second fails,
					// current stays at 1 after the removal, and the former third entry is tried
					// next.
					current++;
				}
				catch
				{
					// the call to subscribe failed - revoke the subscription
					subscriptions.RemoveAt(current);
					// call any event subscribers to let them know the subscription was revoked
					onResubscriptionFailed(new ItemResubscriptionFailedEventArgs(subscription.ItemID, subscription.EventName, subscription.EventHandler));
				}
			}
		}

		/// <summary>
		/// The null check is needed because ResubscriptionFailed is a plain public delegate field
		/// with no handlers by default. It is raised once per dropped subscription, after the entry
		/// has left the list.
		/// </summary>
		private void onResubscriptionFailed(ItemResubscriptionFailedEventArgs e)
		{
			if (ResubscriptionFailed != null)
			{
				ResubscriptionFailed(this, e);
			}
		}
		
		/// <summary>
		/// All three of itemID, eventName and handler must match. Delegate == compares target and
		/// method. Subscribe does not reject duplicates, so the same triple can be stored twice.
		/// This returns the first match, and each Unsubscribe removes one copy. It returns -1 when
		/// nothing matches.
		/// </summary>
		private int findIndexOfSubscription(Guid itemID, string eventName, System.EventHandler eventHandler)
		{
			for (int i = 0; i < subscriptions.Count; i++)
			{
				ServerItemSubscription b = (ServerItemSubscription) subscriptions[i];

				if (b.ItemID == itemID && b.EventName == eventName && b.EventHandler == eventHandler)
				{
					return i;
				}
			}						
			
			return -1;
		}
		
		/// <summary>
		/// Starts processing events.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> of the item being started.</param>
		public void Start(Guid itemID)
		{
			// The connection check runs outside the try, so anything it throws is not passed
			// through ProcessConnectionError.
			CheckConnected();

			try
			{
				// Only SocketException and WebException are translated. Exceptions raised by the
				// remote method itself propagate as they are.
				serverItem.Start(itemID);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Start", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Start", webex);
			}
		}

		/// <summary>
		/// Stops processing events.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> of the item being stopped.</param>
		public void Stop(Guid itemID)
		{
			CheckConnected();

			try
			{
				serverItem.Stop(itemID);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Stop", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Stop", webex);
			}
		}

		/// <summary>
		/// Invokes the specified item method.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> of the item that has the <paramref name="methodName"/>.</param>
		/// <param name="methodName">The name of the method to be invoked.</param>
		/// <param name="args">An array of objects to be passed to the <paramref name="methodName"/>.</param>
		/// <returns>The object returned by <paramref name="methodName"/>.</returns>
		/// <exception cref="Torleren.Vellelia.Runtime.Remoting.RemotingException">An error occurred while publishing the object reference.</exception>
		/// <exception cref="System.ApplicationException">Flow control was unable to stop the thread.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">itemID is a <see cref="Guid.Empty"/>.</exception>
		/// <exception cref="System.ArgumentNullException">methodName is a <c>null</c> reference.</exception>
		/// <exception cref="Torleren.Common.ArgumentEmptyStringException">methodName is <see cref="String.Empty"/>.</exception>
		/// <exception cref="System.ArgumentException">The <paramref name="itemID"/> item doesn't have a <paramref name="methodName"/> method.</exception>
		/// <exception cref="System.Reflection.AmbiguousMatchException">The <paramref name="itemID"/> item has more than one <paramref name="methodName"/> method.</exception>
		/// <exception cref="System.InvalidOperationException">The method leads to re-entrant flow.</exception>
		/// <exception cref="System.Reflection.TargetInvocationException">The invoked method throws an exception.</exception>
		public object Invoke(Guid itemID, string methodName, params object[] args)
		{
			CheckConnected();

			try
			{
				// Arguments are not checked locally. The documented argument exceptions come from
				// the remote side.
				return serverItem.Invoke(itemID, methodName, args);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Invoke(Guid, string, object[])", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Invoke(Guid, string, object[])", webex);
			}
		}

		/// <summary>
		/// Invokes the specified item method.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> of the item that has the <paramref name="methodName"/>.</param>
		/// <param name="methodName">The name of the method to be invoked.</param>
		/// <param name="parameterTypeNames">An array of parameter type names that specifies the types of parameters to search for when invoking the <paramref name="methodName"/> method.</param>
		/// <param name="args">An array of objects to be passed to the <paramref name="methodName"/>.</param>
		/// <returns>The object returned by <paramref name="methodName"/>.</returns>
		/// <remarks>This method is used to invoke a method of a specific type when more than one method is exported with the same name.</remarks>
		/// <exception cref="System.Security.SecurityException">The requested reflection permission is not granted.</exception>
		/// <exception cref="Torleren.Vellelia.Runtime.Remoting.RemotingException">An error occurred while publishing the object reference.</exception>
		/// <exception cref="System.ApplicationException">Flow control was unable to stop the thread.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">itemID is a <see cref="Guid.Empty"/>.</exception>
		/// <exception cref="System.ArgumentNullException">The <paramref name="methodName"/> argument is a <c>null</c> reference.</exception>
		/// <exception cref="System.ArgumentNullException">A <c>null</c> element of <paramref name="parameterTypeNames"/> is a <c>null</c> reference.</exception>
		/// <exception cref="Torleren.Common.ArgumentEmptyStringException">methodName is <see cref="String.Empty"/>.</exception>
		/// <exception cref="System.ArgumentException">A parameter type name in <paramref name="parameterTypeNames"/> does not identify a type.</exception>
		/// <exception cref="System.ArgumentException">The <paramref name="itemID"/> type doesn't have a <paramref name="methodName"/> method.</exception>
		/// <exception cref="System.Reflection.AmbiguousMatchException">The item has more than one <paramref name="methodName"/> method.</exception>
		/// <exception cref="System.InvalidOperationException">The method leads to re-entrant flow.</exception>
		/// <exception cref="System.Reflection.TargetInvocationException">The invoked method throws an exception.</exception>
		public object Invoke(Guid itemID, string methodName, string[] parameterTypeNames, params object[] args)
		{
			CheckConnected();

			try
			{
				return serverItem.Invoke(itemID, methodName, parameterTypeNames, args);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Invoke(Guid, string, string[], object[])", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Invoke(Guid, string, string[], object[])", webex);
			}
		}

		/// <summary>
		/// Subscribes to events on a type.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> of the item that has the <paramref name="eventName"/>.</param>
		/// <param name="eventName">The name of the event to subscribe to.</param>
		/// <param name="handler">The <see cref="EventHandler"/> to be called for the <paramref name="eventName"/> event.</param>
		/// <exception cref="System.Security.SecurityException">
		///		<paramref name="eventName"/> is protected and the caller doesn't have the required <see cref="System.Security.Permissions.ReflectionPermission"/>.
		///		<para>-or-</para>
		///		The caller does not have permission to add a handler for the specified event. 
		///		This exception is thrown when the caller does not have permission to access the event or its adder and remover accessors.
		///	</exception>
		/// <exception cref="Torleren.Vellelia.Runtime.Remoting.RemotingException">An error occurred while publishing the remote object reference.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">itemID is a <see cref="Guid.Empty"/>.</exception>
		/// <exception cref="System.ArgumentNullException">eventName is a <c>null</c> reference.</exception>
		/// <exception cref="Torleren.Common.ArgumentEmptyStringException">eventName is <see cref="String.Empty"/>.</exception>
		/// <exception cref="System.ArgumentNullException">handler is a <c>null</c> reference.</exception>
		/// <exception cref="System.ArgumentException">The <paramref name="itemID"/> item doesn't have a <paramref name="eventName"/> event.</exception>
		/// <exception cref="System.InvalidOperationException">The event does not have a public adder.</exception>
		public void Subscribe(Guid itemID, string eventName, System.EventHandler handler)
		{
			// Arguments are validated before CheckConnected, so bad arguments are reported even
			// while disconnected.
			if (itemID == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException("itemID");
			}

			if (eventName == null) 
			{
				throw new ArgumentNullException("eventName");
			}

			if (eventName.Length == 0) 
			{
				throw new Torleren.Common.ArgumentEmptyStringException("eventName");
			}

			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}

			CheckConnected();
			// The subscription is built before the remote call but stored only after subscribe
			// returns. A rejected subscription therefore leaves nothing to replay on the next
			// Connect.
			ServerItemSubscription subscription = new ServerItemSubscription(itemID, eventName, handler);

			// Subscribe to event - this can fail
			subscribe(subscription);

			// if we were able to subscribe ourself to this event on the other end
			// then add this subscription to our subscription collection
			subscriptions.Add(subscription);
		}

		/// <summary>
		/// Unsubscribes from events on an item.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> of the item that has the <paramref name="eventName"/>.</param>
		/// <param name="eventName">The name of the event to unsubscribe from.</param>
		/// <param name="handler">The <see cref="EventHandler"/> that was subscribed to the <paramref name="eventName"/> event.</param>
		/// <exception cref="System.Security.SecurityException">
		///		<paramref name="eventName"/> is protected and the caller doesn't have the required <see cref="System.Security.Permissions.ReflectionPermission"/>.
		///		<para>-or-</para>
		///		The caller does not have permission to remove a handler for the specified event. 
		///		This exception is thrown when the caller does not have permission to access the event or its adder and remover accessors.
		///	</exception>
		/// <exception cref="Torleren.Vellelia.Runtime.Remoting.RemotingException">An error occurred while publishing the object reference.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">itemID is a <see cref="Guid.Empty"/>.</exception>
		/// <exception cref="System.ArgumentNullException">eventName is a <c>null</c> reference.</exception>
		/// <exception cref="Torleren.Common.ArgumentEmptyStringException">eventName is <see cref="String.Empty"/>.</exception>
		/// <exception cref="System.ArgumentNullException">handler is a <c>null</c> reference.</exception>
		/// <exception cref="System.ArgumentException">The <paramref name="itemID"/> doesn't have a <paramref name="eventName"/> event.</exception>
		/// <exception cref="System.InvalidOperationException">The event does not have a public remover.</exception>
		public void Unsubscribe(Guid itemID, string eventName, System.EventHandler handler)
		{
			if (itemID == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException("itemID");
			}
	
			if (eventName == null)
			{
				throw new ArgumentNullException("eventName");
			}

			if (eventName.Length == 0)
			{
				throw new Torleren.Common.ArgumentEmptyStringException("eventName");
			}

			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}

			CheckConnected();

			// find the subscription we're looking for based on eventName and eventHandler
			int subscriptionIndex = findIndexOfSubscription(itemID, eventName, handler);

			// When no matching local entry exists, the call returns silently without contacting
			// the server.
			if (subscriptionIndex != -1)
			{
				// The stored entry is needed because the remote side was given a delegate over its
				// EventHandlerWrapper, not over the caller's handler.
				ServerItemSubscription subscription = (ServerItemSubscription) subscriptions[subscriptionIndex];
				try
				{
					// unsubscribe to the remote event
					serverItem.Unsubscribe(itemID, eventName, new System.EventHandler(subscription.EventHandlerWrapper));
				}
				catch (SocketException se)
				{
					throw ProcessConnectionError(this.serverItem.GetType().FullName, "Unsubscribe", se);
				}
				catch (WebException webex)
				{
    				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Unsubscribe", webex);
				}

				// Remove the subscription
				subscriptions.RemoveAt(subscriptionIndex);
			}
		}

		/// <summary>
		/// Authorizes the current user for the access of the specified permission on the specified item.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> of the item.</param>
		/// <param name="name">The name of the permission.</param>
		/// <returns><c>true</c> if the current user has the permission; otherwise <c>false</c>.</returns>
		public bool Authorize(Guid itemID, string name)
		{
			CheckConnected();

			try
			{
				return serverItem.Authorize(itemID, name);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Authorize", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Authorize", webex);
			}
		}

		/// <summary>
		/// Authorizes the current user for the access of the specified permission on the specified item.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> of the item.</param>
		/// <param name="name">The name of the permission.</param>
		/// <param name="auditTag">Audit information for the authorization request.</param>
		/// <returns><c>true</c> if the current user has the permission; otherwise <c>false</c>.</returns>
		public bool Authorize(Guid itemID, string name, string auditTag)
		{
			CheckConnected();

			try
			{
				return serverItem.Authorize(itemID, name, auditTag);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Authorize", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "Authorize", webex);
			}
		}

		/// <summary>
		/// Retrieves the effective permissions for the current user for the specified item.
		/// </summary>
		/// <param name="id">The unique identifier of the item to retrieve permissions for.</param>
		/// <returns>The effective permissions for the current user on the specified item.</returns>
		public Torleren.Security.Authorization.EffectiveScope GetPermissions(Guid id)
		{
			CheckConnected();

			try
			{
				return serverItem.GetPermissions(id);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "GetPermissions", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(this.serverItem.GetType().FullName, "GetPermissions", webex);
			}
		}

		#endregion
	}
}
