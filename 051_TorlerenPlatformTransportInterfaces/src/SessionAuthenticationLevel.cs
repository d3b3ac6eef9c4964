namespace Torleren.Platform.Transport
{
    /// <summary>
    /// How far the peer of a session has been authenticated; higher values trust more.
    /// </summary>
    public enum SessionAuthenticationLevel
    {
        Invalid = 0,
        Unauthenticated = 1,
        Anonymous = 2,
        Authenticated = 3,
        SystemAuthenticated = 4,
        Peer = 5,
        PeerServer = 6,
    }
}
