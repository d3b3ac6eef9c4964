/*
 * Carries a data source's name, id, online flag, priority and peer state as one unchanging value.
 * Every field is set once in the constructor and is only exposed through getters, so a reader sees
 * the snapshot taken when the object was built.
 */
namespace Torleren.Platform.PSI.Server
{
    public class DSStatusChangedData
    {
        public DSStatusChangedData(string name, int id, bool online, short priority, PSI.PeerDataSourceState peerState)
        {
            this._name = name;
            this._id = id;
            // The online flag and the peer state are stored independently, and the constructor
            // does not check that they agree.
            this._online = online;
            this._priority = priority;
            this._peerState = peerState;
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public int Id
        {
            get
            {
                return this._id;
            }
        }

        public bool Online
        {
            get
            {
                return this._online;
            }
        }

        public short Priority
        {
            get
            {
                return this._priority;
            }
        }

        public PSI.PeerDataSourceState PeerState
        {
            get
            {
                return this._peerState;
            }
        }

        private string _name;
        private int _id;
        private bool _online;
        private short _priority;
        private PSI.PeerDataSourceState _peerState;
    }
}
