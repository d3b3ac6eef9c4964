/*
 * Callback signature for a received message, with its sender session and the task it originated
 * from.
 */
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
	public delegate void ReceivedMessageHandler(SessionProxy sender, IMessage message, ITask originatingTask);
}
