/*
 * Predicate over a received message, its sender session and the task it originated from.
 */
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
	public delegate bool MessageFilter(SessionProxy sender, IMessage message, ITask originatingTask);
}
