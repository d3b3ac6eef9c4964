using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Proxy for the session to provide reference to the cluster
    /// </summary>
    internal class ClusterSessionProxy : SessionProxy
    {
        private ICluster _cluster;

        ///<summary>
        ///Default Constructor for a cluster sessiom.
        ///</summary>
        public ClusterSessionProxy(ISession session, ITaskQueue taskQueue, ICluster cluster)
            : base(session, taskQueue)
        {
            _cluster = cluster;
        }
        #region SessionProxy Members

        public ICluster Cluster
        {
            get
            {
                return _cluster;
            }
        }
        #endregion
    }
}
