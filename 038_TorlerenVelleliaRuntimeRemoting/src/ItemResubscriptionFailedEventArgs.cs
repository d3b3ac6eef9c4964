using System;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Provides data for the <see cref="RemoteItemDelegator.ItemResubscriptionFailed"/> event.
	/// </summary>
	[Serializable()]
	public class ItemResubscriptionFailedEventArgs : EventArgs
	{
		private Guid itemID;
		private string eventName;
		private EventHandler eventHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemResubscriptionFailedEventArgs"/> class
		/// with the item ID, event name, and subscribed event handler.
		/// </summary>
		/// <param name="itemID">The <see cref="Guid"/> that represents the item ID.</param>
		/// <param name="eventName">A <see cref="String"/> representing the name of the event.</param>
		/// <param name="eventHandler">A <see cref="EventHandler"/> representing the code to execute when the event occurs.</param>
		public ItemResubscriptionFailedEventArgs(Guid itemID, string eventName, EventHandler eventHandler)
		{
			// No validation is done here, so any field may be empty or null.
			this.itemID = itemID;
			this.eventName = eventName;
			this.eventHandler = eventHandler;
		}

		/// <summary>
		/// Gets a <see cref="Guid"/> representing the item ID.
		/// </summary>
		public Guid ItemID
		{
			get { return itemID; }
		}

		/// <summary>
		/// Gets a <see cref="String"/> representing the name of the event.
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
	}
}
