using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Monitors the connection to the server.
	/// </summary>
	public interface IClientConnection
	{
		/// <summary>
		/// Notifies the client and server that this session is over.
		/// </summary>
		void Close();

		/// <summary>
		/// It is called by the client heartbeat; returning false or throwing makes the client
		/// reconnect.
		/// </summary>
		bool ConfirmConnection();

		IServerProject GetServerProject();
		
		IServerProjectData GetServerProjectData();

		IServerItem GetServerItem();

		IServerItemData GetServerItemData();

		INotifyDiagnostics GetServerDiagnostics();
	}
}
