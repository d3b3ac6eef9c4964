namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Remote client connections are created with this interface.
	/// </summary>
	public interface IServer
	{
		/// <summary>
		/// Creates a client/server connection.
		/// </summary>
		/// <param name="serverConnection">Client connection.</param>
		/// <returns>Client/server connection.</returns>
		IClientConnection OpenConnection(ServerConnection serverConnection);
	}
}
