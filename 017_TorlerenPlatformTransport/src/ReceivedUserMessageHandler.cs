/*
 * Received-message callback signature that also passes an IUser along with the sender, message and
 * task.
 */
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
	public delegate void ReceivedUserMessageHandler(SessionProxy sender, IMessage message, ITask originatingTask, IUser user);
}
