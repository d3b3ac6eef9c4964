using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Client
{
    // this needs to be in a seperate file so it can be used in both ICluster and
    // Cluster.
    //
    public delegate void ClusterSessionEventHandler(ICluster cluster, SessionProxy sessionProxy);
}
