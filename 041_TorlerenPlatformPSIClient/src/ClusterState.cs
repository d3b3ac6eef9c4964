namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Defines all possible cluster states.
    /// </summary>
    public enum ClusterState
    {
        /// <summary>
        /// Disabled is the default value, so an uninitialised ClusterState reads as disabled.
        /// </summary>
        Disabled,
        Enabled
    }
}
