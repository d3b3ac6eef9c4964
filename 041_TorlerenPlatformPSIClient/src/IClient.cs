using System;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// <para>The PSI Client handles all major tasks, such as resolving tags,
    /// enabling or disabling client clusters and sending messages to Cicode
    /// contexts on PSI Servers.</para>
    /// <para>Only ever intended to have one active instance per process,
    /// Client is effectively implemented as a singleton.</para>
    /// </summary>
    public interface IClient
    {
        /// <summary>
        /// <para>Stops the client by sending Logoff requests to all sessions.</para>
        /// <para>Shutdown all receive threads to stop further block resolves.</para>
        /// </summary>
        void Shutdown(ClientShutdownMode mode);

        /// <summary>
        /// Adds a new cluster to the client.
        /// <para>
        /// Will throw an error if new clusters cannot all be created up front.
        /// This happens when all clusters are required to be created
        /// before sessions are established.
        /// </para>
        /// </summary>
        /// <param name="clusterName">The name of the cluster to add.</param>
        void AddCluster(string clusterName);

        /// <summary>
        /// Enables a cluster.
        /// </summary>
        /// <param name="clusterName">The name of the cluster to enable.</param>
        void ClusterEnable(string clusterName);

        /// <summary>
        /// Disables a cluster.
        /// </summary>
        /// <param name="clusterName">The name of the cluster to disable.</param>
        void ClusterDisable(string clusterName);

        /// <summary>
        /// <para>Adds a cluster proxy to the client.</para>
        /// <para>The Client utilises this proxy to connect to the
        /// specified cluster, and maintain the connection.</para>
        /// </summary>
        void AddClusterProxy(ClusterProxy clusterProxy);

        /// <summary>
        /// <para>Removes a Cluster Proxy from the client.</para>
        /// <para>Any sessions known by the proxy will be closed,
        /// and logged off.</para>
        /// </summary>
        void RemoveClusterProxy(ClusterProxy clusterProxy);

        /// <summary>
        /// <para>Adds an existing PSI transport session to the
        /// client, and assigns it to the specified cluster.</para>
        /// <para>Used by Server implementations.</para>
        /// </summary>
        void AddSession(String clusterName, ISession session);
    }
}
