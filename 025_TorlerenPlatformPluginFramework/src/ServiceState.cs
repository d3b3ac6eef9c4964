namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// The state of a service.
    /// </summary>
    public enum ServiceState
    {
        UnInitialised,
        /// <summary>
        /// The same state as <see cref="UnInitialised"/>; both spellings are in use.
        /// </summary>
        Uninitialized = UnInitialised,
        Initialising,
        Started,
        Running,
        Operational,
        Static
    }
}
