/*
 * Describes a session to one peer. Its start, stop and reset methods return tasks to wait on, its
 * events report connection, authentication and water-mark changes, and messages go out through
 * Send, optionally with a user.
 */
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// A session: a connection to one peer that carries messages over one or more transports.
    /// </summary>
    public interface ISession : IDiagnosticProvider<SessionDiagnosticRecord>
    {
        string Name { get; }

        bool IsServer { get; }

        SessionAuthenticationLevel AuthenticationLevel { get; set; }

        ITaskQueue TaskQueue { get; }

        string SecurityDescription { get; }

        long NextMessageId();

        event ConnectedEventHandler Connected;
        event SessionEventHandler ConnectFailed;
        event SessionEventHandler Disconnected;
        event ReceivedEventHandler Received;
        event AuthenticationChangedEventHandler AuthenticationChanged;
        event SessionEventHandler HighWaterMark;
        event SessionEventHandler LowWaterMark;

        ITask Start();

        ITask Stop();

        ITask Reset();

        /// <summary>
        /// Unlike Start, this task yields a ConnectionState: the state after the first attempt to
        /// connect.
        /// </summary>
        ITask<ConnectionState> StartAndWaitForFirstConnectAttempt();

        Task<SessionAttachData> GetSessionProperties();

        void Send(IMessage msg, bool delayedSendAllowed);

        void Send(IMessage msg, bool delayedSendAllowed, IUser user);

        void RemoveUserReference(IUser user);

        /// <summary>
        /// Leaving out autoReconnect passes true.
        /// </summary>
        void AddTransport(ITransport transport, bool autoReconnect = true);
    }

    /// <summary>
    /// A session that uses the first connected of several prioritised sessions.
    /// </summary>
    public interface IRedundantSession
    {
        string ActiveSessionName { get; }

        event SessionEventHandler SubSessionConnected;
        event SessionEventHandler SubSessionDisconnected;
        event SessionEventHandler ActiveSessionConnected;
        event SessionEventHandler ActiveSessionDisconnected;
    }
}
