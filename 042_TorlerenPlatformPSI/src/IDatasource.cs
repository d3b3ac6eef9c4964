using System;

namespace Torleren.Platform.PSI
{
    using Torleren.Platform.PluginFramework;

    /// <summary>
    /// Represents a generic data source, regardless of type, capability or protocol.
    /// </summary>
    /// <remarks>
    /// Datasources are not directly called be the PSI or the connector (a higher level entity).
    /// Any and all interaction is performed by subscriptions activated or deactivated by the
    /// <see cref="IConnector">connector</see> (datasources are never told to activate or
    /// deactivate a subscription). This can happen on behalf of a <see cref="ISubscription">
    /// subscription</see> on a <see cref="ITag">tag</see> via the
    /// <see cref="ITagResolver.ResolveTag"/> method.
    /// </remarks>
    public interface IDatasource : ITagResolver, IService
    {
        /// <summary>
        /// Gets the name of this data source within the connector. This value is unique within
        /// each connector.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the online status of the data source. This should be true if the device the
        /// source represents is online and accessible. Once a data source has been designated
        /// as offline, it will be used only as a last resort if a fall back is desired by a
        /// consumer.
        /// </summary>
        bool OnlineStatus { get; }

        /// <summary>
        /// Gets the priority level, or rank, or precedence, of the data source. The lowest value
        /// specifies the highest priority data source. Once a tag has been resolved, the highest
        /// priority data source is always used. If the highest priority data source later fails,
        /// lesser priority data sources will be used. If a lesser priority data source is later
        /// resolved, it will be used in preference to lower priority ones.
        /// </summary>
        short Priority { get; }

        /// <summary>Gets a value indicating whether this data source supports dynamically defined tags.</summary>
        /// <value><c>true</c> if this source supports dynamic tags; otherwise, <c>false</c>.</value>
        bool SupportsDynamicTags { get; }

        /// <summary>Gets a value indicating whether this data source support local tag writing.</summary>
        /// <value><c>true</c> if this source supports local writing; otherwise, <c>false</c>.</value>
        bool WriteLocal { get; }

        /// <summary>
        /// Stops this datasource in the manner the mode selects. Datasources are never called
        /// directly to activate or deactivate subscriptions; the connector drives them, so shutting
        /// one down makes its tags fall back to lower priority sources, and an offline source is
        /// used only as a last resort. Status changes, such as a lost device connection, are
        /// reported through the status changed event rather than by this call.
        /// </summary>
        void Shutdown(DatasourceShutdownMode mode);

        /// <summary>
        /// A status change event. This can be triggered if connection to the underlying device
        /// is lost, for example.
        /// </summary>
        event EventHandler<StatusChangedEventArgs> OnStatusChanged;
    }
}
