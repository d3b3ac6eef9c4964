namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Represents the delegate that is invoked when item resubscription to the server
	/// has failed after an unsuccessful attempt to reestablish a connection to the 
	/// server and a successful attempt to create a new server project instance.
	/// </summary>
	public delegate void ItemResubscriptionFailedEventHandler(object sender, ItemResubscriptionFailedEventArgs e);
}
