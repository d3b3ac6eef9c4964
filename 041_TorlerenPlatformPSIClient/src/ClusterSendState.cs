namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Defines the result of the send message command.
    /// </summary>
    public enum ClusterSendState
    {
        /// <summary>
        /// Member order fixes the underlying integer values, so insert new failures before
        /// FailureUnknown rather than reordering.
        /// </summary>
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
