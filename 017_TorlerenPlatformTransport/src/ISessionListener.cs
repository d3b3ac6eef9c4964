using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Creates server sessions for the connections its transport listeners accept.
    /// </summary>
    public interface ISessionListener
    {
        string Name { get; }

        ITaskQueue TaskQueue { get; }

        ConnectionState State { get; }

        System.Collections.Generic.IList<ISession> ServerSessionList { get; }

        event ListenerEventHandler SessionAdded;
        event ListenerEventHandler SessionRemoved;

        ITask Start();

        ITask Stop();

        void AddTransportListener(ITransportListener listener);
    }
}
