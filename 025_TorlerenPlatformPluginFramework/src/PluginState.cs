namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// The state of a plugin.
    /// </summary>
    public enum PluginState
    {
        /// <summary>
        /// Created, but not yet initialised by the host.
        /// </summary>
        Uninitialised,
        /// <summary>
        /// The same state as <see cref="Uninitialised"/>: created and not yet initialised.
        /// </summary>
        Instantiated = Uninitialised,
        Loaded,
        Started,
        Stopped
    }
}
