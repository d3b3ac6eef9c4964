namespace Torleren.Platform.Net.Session.Null
{
    /// <summary>
    /// The session states under the names this session uses for them: Null is Disconnected,
    /// Closed is Disconnecting, and Opening is a listener taking in a connection (Accepting).
    /// </summary>
    internal static class SessionStates
    {
        internal const Session.SessionStates Null = Session.SessionStates.Disconnected;
        internal const Session.SessionStates Closed = Session.SessionStates.Disconnecting;
        internal const Session.SessionStates Listening = Session.SessionStates.Listening;
        internal const Session.SessionStates Opening = Session.SessionStates.Accepting;
        internal const Session.SessionStates Connecting = Session.SessionStates.Connecting;
        internal const Session.SessionStates Connected = Session.SessionStates.Connected;
    }
}
