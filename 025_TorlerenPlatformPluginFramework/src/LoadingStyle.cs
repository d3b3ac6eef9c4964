namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// When the assembly of a configured service provider is loaded.
    /// </summary>
    public enum LoadingStyle
    {
        /// <summary>
        /// Loaded and started when the host starts.
        /// </summary>
        Startup,
        /// <summary>
        /// Loaded and started on the first request for one of its services.
        /// </summary>
        OnDemand
    }
}
