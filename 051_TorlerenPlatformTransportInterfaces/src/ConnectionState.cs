namespace Torleren.Platform.Transport
{
    /// <summary>
    /// State of a session, a session transport or a listener. Versions of the stack named the
    /// same state differently; such names share one value.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>Not started, stopped cleanly, or a closed listener.</summary>
        NotConnected = 0,
        DisconnectedClean = NotConnected,
        Idle = NotConnected,
        Closed = NotConnected,
        disconnected = NotConnected,

        /// <summary>The connection was lost; a client keeps trying to reconnect.</summary>
        Disconnected = 1,
        DisconnectedWithProblems = Disconnected,
        Reconnecting = Disconnected,
        ConnectionRetry = Disconnected,

        /// <summary>Stopping, or a listener that is closing.</summary>
        Closing = 2,
        Disconnecting = Closing,
        Stopping = Closing,
        disconnecting = Closing,

        /// <summary>Connecting or negotiating the handshake.</summary>
        Connecting = 3,
        Negotiating = Connecting,

        /// <summary>Connected and identified: messages flow.</summary>
        Connected = 4,
        Authenticated = Connected,
        Established = Connected,
        ESTABLISHED = Connected,
        Ready = Connected,
        Active = Connected,

        /// <summary>A stop is under way and the session starts again once it is stopped.</summary>
        ResetRequested = 5,

        /// <summary>A listener that is being opened.</summary>
        Opening = 6,

        /// <summary>A listener that accepts connections.</summary>
        Listening = 7,
        Open = Listening,
    }
}
