using System;
using System.Diagnostics.CodeAnalysis;

using Torleren.Vellelia.Data;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Represents a subscription to the <see cref="IProject.DataUpdated"/> event,
	/// for use through remoting.
	/// </summary>
	public sealed class ServerProjectDataSubscription : MarshalByRefObject
	{
		/// <summary>
		/// Subscriptions are equal when their client IDs match, whatever the handler. So a
		/// collection keyed on them holds at most one subscription per client.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1084:AvoidReturningArraysFromReadOnlyProperties")]
		private ProjectDataUpdatedEventHandler eventHandler;
		private Guid clientID;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerProjectDataSubscription"/> class with the
		/// specified client ID and event handler.
		/// </summary>
		/// <param name="clientID">The <see cref="Guid"/> that identifies the client.</param>
		/// <param name="eventHandler">A <see cref="ProjectDataUpdatedEventHandler"/> representing the code to execute when the event occurs.</param>
		public ServerProjectDataSubscription(Guid clientID, ProjectDataUpdatedEventHandler eventHandler)
		{
			// An empty client ID is rejected because equality and hashing depend only on this
			// value.
			if (clientID == Guid.Empty)
			{
				throw new ArgumentException("The client ID must not be empty.", "clientID");
			}

			if (eventHandler == null)
			{
				throw new ArgumentNullException("eventHandler");
			}

			this.eventHandler = eventHandler;
			this.clientID = clientID;
		}

		#region Public Properties

		/// <summary>
		/// Gets a <see cref="Guid"/> representing the ID of the client that is subscribed.
		/// </summary>
		public Guid ClientID
		{
			get { return clientID; }
		}

		/// <summary>
		/// Gets a <see cref="ProjectDataUpdatedEventHandler"/> representing the code to execute when the event occurs.
		/// </summary>
		public ProjectDataUpdatedEventHandler EventHandler
		{
			get { return eventHandler; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Wraps the execution of an <see cref="EventHandler"/> when the event occurs.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="ProjectDataUpdatedEventArgs"/> that contains the event data.</param>
		/// <remarks>
		/// <para>This method is required to provide a transient object to be contacted remotely, when subscribing to
		/// an event handler on another application domain. The standard event handler delegate is assumed to be stale after
		/// that application domain is unloaded (a likely reason for the event that the client is unsubscribed).</para>
		/// </remarks>
		public void EventHandlerWrapper(object sender, ProjectDataUpdatedEventArgs e)
		{
			// The server calls this method on the remote wrapper rather than holding the client's
			// own delegate, so one client can be unsubscribed by ID.
			EventHandler(sender, e);
		}

		/// <summary>
		/// Determines whether the current instance is equal to the specified object.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current instance.</param>
		/// <returns><b>true</b> if the specified object is a <see cref="ServerProjectDataSubscription"/> and the client ID matches, otherwise <b>false</b>.</returns>
		public override bool Equals(object obj)
		{
			ServerProjectDataSubscription item = obj as ServerProjectDataSubscription;
			if ((item != null) && (item.clientID == this.clientID))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the hash code to use for the current instance of this object.
		/// </summary>
		/// <returns>A <see cref="int"/> representing the hash code of the current instance.</returns>
		public override int GetHashCode()
		{
			return clientID.GetHashCode();
		}

		/// <summary>
		/// Overridden to ensure that the object's lease never expires.
		/// </summary>
		/// <returns>A null lease, to indicate an eternal lease.</returns>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#endregion
	}
}
