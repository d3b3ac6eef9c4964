/*
 * Callback signature for a disconnect, passing the task it originated from.
 */
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
	public delegate void AsyncMessageDisconnectHandler(ITask originatingTask);
}
