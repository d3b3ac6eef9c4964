/*
 * Delegate signature for ICluster.ClusterStateChanged, passing the cluster whose state changed.
 */
namespace Torleren.Platform.PSI.Client
{
    public delegate void ClusterStateChangedEventHandler(ICluster sender);
}
