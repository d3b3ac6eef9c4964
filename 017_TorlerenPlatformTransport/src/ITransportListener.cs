using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Accepts incoming connections and hands each on as a transport.
    /// </summary>
    public interface ITransportListener
    {
        event AcceptedEventHandler Accepted;

        ITaskQueue TaskQueue { get; }

        ITask Startup();

        ITask Shutdown();
    }
}
