namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// A service that a plugin provides and the host creates by name or by interface.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Called by the host once the configured service properties have been applied.
        /// </summary>
        void InitialiseService();

        /// <summary>
        /// Called by the plugin when it shuts down.
        /// </summary>
        void FinaliseService();

        /// <summary>
        /// Gets the state of the service.
        /// </summary>
        ServiceState ServiceState { get; }
    }
}
