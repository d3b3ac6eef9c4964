namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Defines the most common states that subscriptions can have.
    /// </summary>
    public enum RemoteTagStatus
    {
        /// <summary>
        /// Initialising is the default value for an unset status.
        /// </summary>
        Initialising,
        Unresolved,
        ResolvedOffline,
        ResolvedOnline,
        Disposed,
        Evicted
    }   
}
