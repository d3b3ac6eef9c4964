/*
 * Callback signature raised by TransportListener.OnAccepted with each newly accepted transport.
 */
namespace Torleren.Platform.Transport
{
	public delegate void AcceptedEventHandler(ITransport transport);
}
