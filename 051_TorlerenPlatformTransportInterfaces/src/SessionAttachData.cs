/*
 * Carries the facts a session proxy receives when it attaches: connection state, message version,
 * authentication level and remote address, each set only through the constructor and read-only
 * afterwards.
 */
namespace Torleren.Platform.Transport
{
    /// <summary>
    /// What a session proxy learns about its session when it attaches.
    /// </summary>
    public struct SessionAttachData
    {
        public SessionAttachData(ConnectionState state, MessageVersion protocol, SessionAuthenticationLevel authenticationLevel, string remoteAddress)
        {
            State = state;
            Protocol = protocol;
            AuthenticationLevel = authenticationLevel;
            RemoteAddress = remoteAddress;
        }

        public ConnectionState State { get; }

        public MessageVersion Protocol { get; }

        /// <summary>
        /// Higher values trust the peer more; a default-constructed value leaves this at Invalid
        /// (0).
        /// </summary>
        public SessionAuthenticationLevel AuthenticationLevel { get; }

        public string RemoteAddress { get; }
    }
}
