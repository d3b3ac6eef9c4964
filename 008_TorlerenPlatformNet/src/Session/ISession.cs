using System;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// One connection endpoint; a listener can hold child sessions through Register and Unregister.
    /// </summary>
    public interface ISession
    {
        SessionStates State { get; }

        string Name { get; }

        int ServiceId { get; }

        short Version { get; }

        event EventHandler<SessionEventArgs> ConnectedEventHandler;
        event EventHandler<SessionEventArgs> ConnectingEventHandler;
        event EventHandler<SessionEventArgs> AcceptingEventHandler;
        event EventHandler<SessionEventArgs> DisconnectedEventHandler;
        event EventHandler<SessionEventArgs> DisconnectingEventHandler;
        event EventHandler<SessionEventArgs> ReceivedEventHandler;
        event EventHandler<SessionEventArgs> SentEventHandler;

        void Listen();

        void Connect();
        
        void Disconnect();

        /// <summary>
        /// Receive and Send report with a bool rather than throwing, and raise ReceivedEventHandler
        /// and SentEventHandler.
        /// </summary>
        bool Receive();
        
        bool Send( IMessage msg );
        
        void Register(ISession child);

        void Unregister(ISession child);
    }

    /// <summary>
    /// Disconnected is the first member, so it is the default value of this enum.
    /// </summary>
    public enum SessionStates
    {
        Disconnected,
        Disconnecting,
        Listening,        
        Connecting,
        Accepting,
        Connected,

        // The names the in-process session gives the same states: Null is the default,
        // disconnected state, Closed the state while it shuts down, Opening a listener taking in
        // a connection.
        Null = Disconnected,
        Closed = Disconnecting,
        Opening = Accepting
    }
}
