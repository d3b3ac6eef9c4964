namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Remoting connection state.
	/// </summary>
	public enum ServerConnectionState
	{
		/// <summary>
		/// Connections start as Closed; Unknown is the default enum value.
		/// </summary>
		Unknown = 0,
		Open = 1,
		Closed = 2,
		/// <summary>
		/// Broken means the connection was lost and a reconnect is pending.
		/// </summary>
		Broken = 3
	}
}
