using System.Collections.Generic;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// <para>A Cluster is a logical grouping of sessions. It maintains the connections
    /// within itself by way of its proxy.</para>
    /// <para>Clusters enable and disable themselves basd on their proxies' logic.
    /// They try to maintain a minimum number of sessions as specified by their proxies.</para>
    /// </summary>
    public interface ICluster
    {
        /// <summary>
        /// The name of the cluster, same as the cluster that it was
        /// added as. Typically upper-cased, and with no spaces.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The current state of the cluster. Clusters may be enabled or disabled
        /// at will. Disabled clusters will not resolve or subscribe to new items.
        /// </summary>
        ClusterState State { get; }

        /// <summary>
        /// <para>The sessions that this cluster currently has.</para>
        /// <para>This is a thread safe copy of the currently live session array.</para>
        /// </summary>
        IList<SessionProxy> Sessions { get; }

        /// <summary>
        /// <para>An event that will fire when a session connects to the client.
        /// The eventargs are a session proxy.</para>
        /// <para>These events are not fired when a session in a cluster goes on/offline.
        /// The events only fire when the cluster first becomes aware of a session.</para>
        /// </summary>
        event ClusterSessionEventHandler SessionConnected;

        /// <summary>
        /// An event that will fire when a session disconnects from the client.
        /// The eventargs are a session proxy.
        /// </summary>
        event ClusterSessionEventHandler SessionDisconnected;

        /// <summary>
        /// Fires when the cluster is either enabled or disabled.
        /// </summary>
        event ClusterStateChangedEventHandler ClusterStateChanged;
    }
}
