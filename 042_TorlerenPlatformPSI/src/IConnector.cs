using System.Collections.Generic;

namespace Torleren.Platform.PSI
{
    using Torleren.Platform.Net.Session;
    using Torleren.Platform.PluginFramework;

    /// <summary>
    /// Represents a generic connector.
    /// </summary>
    public interface IConnector : IService
    {
        /// <summary>Gets the name of this connector (must be unique within cluster).</summary>
        string ConnectorName { get; }

        /// <summary>Gets the cluster this connector is a member of.</summary>
        /// <value>The cluster.</value>
        ClusterReference Cluster { get; }

        /// <summary>Gets the RPC listener.</summary>
        ISession Listener { get; }

        /// <summary>Registers a new datasource to be managed by this connector.</summary>
        /// <param name="name">The name of the datasource to register.</param>
        /// <param name="priority">The priority, or rank, or precedence, of the datasource.</param>
        /// <param name="datasource">The datasource.</param>
        void RegisterDatasource(string name, short priority, IDatasource datasource);

        /// <summary>Unregisters a datasource being managed by this connector.</summary>
        /// <param name="name">The name of the datasource to unregister.</param>
        void UnregisterDatasource(string name);
        /// <summary>
        /// Stops this connector and the datasources it manages, in the manner the mode selects.
        /// Datasources are registered by a name unique within the connector and carry a priority
        /// where the lowest value ranks highest, so unregistering one by name leaves resolved tags
        /// to fall back to the next priority source.
        /// </summary>
        void Shutdown(ConnectorShutdownMode mode);

        /// <summary>
        /// Updates all static tags defined by the
        /// <paramref name="tagNames">specified tagnames</paramref>.
        /// </summary>
        /// <param name="datasource">The datasource.</param>
        /// <param name="tagNames">The tagnames.</param>
        void UpdateStaticTags(IDatasource datasource, IList<string> tagNames);

        /// <summary>Updates the data source status.</summary>
        /// <param name="sender">The sender.</param>
        void UpdateDataSourceStatus(object sender);
    }
}
