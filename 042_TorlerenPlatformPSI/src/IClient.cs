namespace Torleren.Platform.PSI
{
    using Torleren.Platform.PluginFramework;

    /// <summary>
    /// Represents a generic PSI client.
    /// </summary>
    /// <remarks>
    /// For information, the client is responsible for providing whatever means it deems fit in order
    /// to have a complete lifetime of plugin services in place (a complete "service loop").
    /// Common examples of functions that a client will provide, are save/restore, online/change/undo
    /// management, database management (creation, updation, de-protection, compaction), monitoring/probing
    /// of services to detect failure or hung states, and replacement of failed/hung services with newer
    /// and working instances (preserving any service state where possible).
    /// </remarks>
    public interface IClient : IService
    {
        /// <summary>
        /// Resolver through which this client obtains tags; the connector keeps its own copies of
        /// tags, so tags resolved here are not shared with other connectors.
        /// </summary>
        ITagResolver TagResolver { get; }

        /// <summary>
        /// Stops the client; the mode selects how the shutdown proceeds.
        /// </summary>
        void Shutdown(ClientShutdownMode mode);
    }
}
