namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Represents the delegate that is invoked when a remote call to the server has failed.
	/// </summary>
	public delegate void RemoteCallFailedEventHandler(object sender, RemoteCallFailedEventArgs e);
}
