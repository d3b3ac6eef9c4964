using System;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Represents the delegate that is invoked when the connection to the server changes state.
	/// </summary>
	public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionStateChangedEventArgs e);

	/// <summary>
	/// Encapsulates the <see cref="ServerConnection.State"/> before and after the change in state.
	/// </summary>
	[Serializable()]
	public class ConnectionStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Both states are captured together, so a handler can see the transition, for example from
		/// Open to Broken.
		/// </summary>
		readonly ServerConnectionState previousState;
		readonly ServerConnectionState currentState;

		public ConnectionStateChangedEventArgs(ServerConnectionState previousState, ServerConnectionState currentState)
		{
			this.previousState = previousState;
			this.currentState = currentState;
		}

		/// <summary>
		/// Gets the previous state.
		/// </summary>
		public ServerConnectionState PreviousState
		{
			get { return previousState; }
		}

		/// <summary>
		/// Gets the current state.
		/// </summary>
		public ServerConnectionState CurrentState
		{
			get { return currentState; }
		}
	}
}
