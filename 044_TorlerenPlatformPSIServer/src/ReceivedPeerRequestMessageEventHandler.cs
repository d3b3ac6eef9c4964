/*
 * Callback shape for a request message received on a peer session.
 */
namespace Torleren.Platform.PSI.Server
{
    public delegate void ReceivedPeerRequestMessageHandler(Torleren.Platform.Transport.ISession sender, Torleren.Platform.Transport.IMessage message);
}
