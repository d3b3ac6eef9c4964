/*
 * Callback signature for session events that carry only the sending SessionProxy.
 */
namespace Torleren.Platform.Transport
{
	public delegate void SessionClientEventHandler(SessionProxy sender);
}
