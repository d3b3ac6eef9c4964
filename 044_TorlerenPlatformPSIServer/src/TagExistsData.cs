/*
 * Holds a data source's priority, hash, online status and peer state, all set once by the
 * constructor and read-only afterwards.
 */
namespace Torleren.Platform.PSI.Server
{
    public class TagExistsData
    {
        public TagExistsData(short dataSourcePriority, int dataSourceHash, bool dataSourceOnlineStatus, PSI.PeerDataSourceState dataSourcePeerState)
        {
            this._dataSourcePriority = dataSourcePriority;
            this._dataSourceHash = dataSourceHash;
            this._dataSourceOnlineStatus = dataSourceOnlineStatus;
            this._dataSourcePeerState = dataSourcePeerState;
        }

        /// <summary>
        /// Yields zero priority and hash, false online status and the peer state enum's default
        /// value, which a caller cannot tell apart from an object built with those same values.
        /// </summary>
        public TagExistsData()
        {
        }

        public short DataSourcePriority { get { return this._dataSourcePriority;} }

        public int DataSourceHash { get { return this._dataSourceHash; } }

        public bool DataSourceOnlineStatus { get { return this._dataSourceOnlineStatus; } }

        public PSI.PeerDataSourceState DataSourcePeerState { get { return this._dataSourcePeerState; } }

        private short _dataSourcePriority;
        private int _dataSourceHash;
        private bool _dataSourceOnlineStatus;
        private PSI.PeerDataSourceState _dataSourcePeerState;
    }
}
