using System;
using System.Diagnostics;

using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Represents a subscription to the trace notifications of the Vellelia back-end project, for use on a remote Vellelia server application.
	/// </summary>
	public sealed class ServerDiagnosticsSubscription : MarshalByRefObject
	{
		#region Private Fields
		private MessageReceivedEventHandler eventHandler;
		private TraceLevel traceLevel;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ServerDiagnosticsSubscription"/> class with the
		/// specified event handler and trace level.
		/// </summary>
		/// <param name="eventHandler">A <see cref="MessageReceivedEventHandler"/> representing the code to execute when the event occurs.</param>
		/// <param name="traceLevel">A <see cref="System.Diagnostics.TraceLevel"/> that determines the level of filtering of trace messages to be reported.</param>
		public ServerDiagnosticsSubscription(MessageReceivedEventHandler eventHandler, TraceLevel traceLevel)
		{
			#region Input Validation
			if (eventHandler == null)
			{
				throw new ArgumentNullException("eventHandler");
			}
			ArgumentCheck.IsEnumDefined((int)traceLevel, "traceLevel", typeof(TraceLevel));
			#endregion

			this.eventHandler = eventHandler;
			this.traceLevel = traceLevel;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets a <see cref="MessageReceivedEventHandler"/> representing the code to execute when the event occurs.
		/// </summary>
		public MessageReceivedEventHandler EventHandler
		{
			get { return eventHandler; }
		}

		/// <summary>
		/// Gets a <see cref="System.Diagnostics.TraceLevel"/> that determines the level of filtering of trace messages to be reported.
		/// </summary>
		public TraceLevel TraceLevel
		{
			get { return traceLevel; }
			set
			{
				// An undefined TraceLevel value is rejected, so a stored level is always valid to
				// replay.
				ArgumentCheck.IsEnumDefined((int)value, "value", typeof(TraceLevel));
				traceLevel = value;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Wraps the execution of an <see cref="EventHandler"/> when the event occurs.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="MessageReceivedEventArgs"/> that contains the event data.</param>
		/// <remarks>
		/// <para>This method is required to provide a transient object to be contacted remotely, when subscribing to
		/// an event handler on another application domain. The standard event handler delegate is assumed to be stale after
		/// that application domain is unloaded (a likely reason for the event that the client is unsubscribed).</para>
		/// </remarks>
		public void EventHandlerWrapper(object sender, MessageReceivedEventArgs e)
		{
			EventHandler(sender, e);
		}

		/// <summary>
		/// Determines whether the current instance is equal to the specified object.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current instance.</param>
		/// <returns><b>true</b> if the specified object is a <see cref="ServerDiagnosticsSubscription"/> and the event handler
		/// and method match, otherwise <b>false</b>.</returns>
		public override bool Equals(object obj)
		{
			ServerDiagnosticsSubscription item = obj as ServerDiagnosticsSubscription;
			// Delegate equality already includes the method, so the second check never changes the
			// result.
			if ((item != null) && (item.EventHandler == this.EventHandler) &&
				(item.EventHandler.Method == this.EventHandler.Method))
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
			// Adding the two hashes stays consistent with Equals, because equal delegates have
			// equal methods.
			return EventHandler.GetHashCode() + EventHandler.Method.GetHashCode();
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
