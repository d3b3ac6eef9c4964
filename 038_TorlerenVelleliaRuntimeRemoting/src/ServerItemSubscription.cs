using System;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Represents a subscription to an event on an item, for use through remoting.
	/// </summary>
	public sealed class ServerItemSubscription : MarshalByRefObject
	{
		private Guid itemID;
		private string eventName;
		private EventHandler eventHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerItemSubscription"/> class with the
		/// specified item ID, event name, and event handler.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> that identifies the item.</param>
		/// <param name="eventName">A <see cref="string"/> representing the name of the event.</param>
		/// <param name="eventHandler">A <see cref="EventHandler"/> representing the code to execute when the event occurs.</param>
		public ServerItemSubscription(Guid itemID, string eventName, EventHandler eventHandler)
		{
			#region Input Validation

			// An empty item ID is rejected as out of range, and an empty event name is rejected,
			// because both of them are part of equality and hashing.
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

			if (eventHandler == null)
			{
				throw new ArgumentNullException("eventHandler");
			}

			#endregion

			this.itemID = itemID;
			this.eventName = eventName;
			this.eventHandler = eventHandler;
		}

		#region Public Properties

		/// <summary>
		/// Gets a <see cref="Guid"/> representing the ID of the item.
		/// </summary>
		public Guid ItemID
		{
			get { return itemID; }
		}

		/// <summary>
		/// Gets a <see cref="string"/> representing the name of the event.
		/// </summary>
		public string EventName
		{
			get { return eventName; }
		}

		/// <summary>
		/// Gets a <see cref="EventHandler"/> representing the code to execute when the event occurs.
		/// </summary>
		public EventHandler EventHandler
		{
			get { return eventHandler; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Wraps the execution of an <see cref="EventHandler"/> when the event occurs.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		/// <remarks>
		/// <para>This method is required to provide a transient object to be contacted remotely, when subscribing to
		/// an event handler on another application domain. The standard event handler delegate is assumed to be stale after
		/// that application domain is unloaded (a likely reason for the event that the client is unsubscribed).</para>
		/// </remarks>
		public void EventHandlerWrapper(object sender, EventArgs e)
		{
			EventHandler(sender, e);
		}

		/// <summary>
		/// Determines whether the current instance is equal to the specified object.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current instance.</param>
		/// <returns><b>true</b> if the specified object is a <see cref="ServerItemSubscription"/> and the item ID, event name and
		/// handler match, otherwise <b>false</b>.</returns>
		public override bool Equals(object obj)
		{
			// Two subscriptions are equal only when the item, the event name and the delegate all
			// match. Delegate equality compares the target and the method.
			ServerItemSubscription item = obj as ServerItemSubscription;
			if ((item != null) && (item.ItemID == this.ItemID) &&
				(item.EventName == this.EventName) && (item.eventHandler == this.EventHandler))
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
			// The hash is XOR-combined from the same three fields that Equals compares, so equal
			// subscriptions always hash alike.
			return ItemID.GetHashCode() ^ EventName.GetHashCode() ^ EventHandler.GetHashCode();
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
