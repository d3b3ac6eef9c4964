/*
 * Outcome codes returned by the Send methods of clusters and the cluster manager.
 */
namespace Torleren.Platform.PSI
{
	public enum ClusterSendState 
	{
		Success,
		FailureNoClustersFound,
		FailureNoClusterSpecified,
		FailureNoSuchCluster,
		FailureClusterDisabled,
		FailureNoSessionsFound,
		FailureSessionNotConnected,
		FailureSessionCannotSend,
		FailureUnknown
	}
}
