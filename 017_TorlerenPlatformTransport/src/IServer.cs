/*
 * Declares a named server in a cluster whose startup, shutdown and listening each return a task,
 * and which reports added sessions.
 */
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    public interface IServer
    {
        string Name { get; }

        string Cluster { get; }

        ITask Startup();

        ITask Shutdown();

        ITask StartListening();

        ITask StopListening();

        void AddListener(ISessionListener listener);

        event SessionEventHandler SessionAdded;
    }
}
