/*
 * Carries one datasource's name and state from a server to its clients. On the wire the name comes
 * first, followed by the fixed 11 bytes of DatasourceState. Deserialize must read in that same
 * order, and Size must give the same count that Serialize returns.
 */
using System;
using System.IO;
using System.Text;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Sent by a server to its clients when a datasource goes on- or off-line or changes its
    /// priority or peer state.
    /// </summary>
    [Serializable]
    public sealed class DatasourceStatusMessage : BasePsiReplyMessage
    {
        private String _datasourceName;
        /// <summary>
        /// Not readonly, so calling _state.Deserialize fills this field in place. On a readonly
        /// struct field the call would run on a copy, and the values it read would be lost.
        /// </summary>
        private DatasourceState _state;

        public DatasourceStatusMessage(String datasourceName, Int32 datasourceHash, Boolean online, Int16 priority, PeerDataSourceState peerState)
        {
            _datasourceName = datasourceName;
            _state = new DatasourceState { Hash = datasourceHash, Online = online, Priority = priority, PeerState = peerState };
        }

        /// <summary>
        /// Leaves the name null and the state zeroed until Deserialize fills them.
        /// </summary>
        public DatasourceStatusMessage()
        {
        }

        public String DatasourceName { get { return _datasourceName; } }
        public Int32 DatasourceHash { get { return _state.Hash; } }
        public Boolean DatasourceOnlineStatus { get { return _state.Online; } }
        public Int16 DatasourcePriority { get { return _state.Priority; } }
        public PeerDataSourceState DatasourcePeerState { get { return _state.PeerState; } }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            // A null name makes BinaryWriter.Write throw. A message built with the parameterless
            // constructor therefore cannot be serialized before Deserialize has filled it.
            bw.Write(_datasourceName);
            return SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8) + _state.Serialize(bw);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            _datasourceName = br.ReadString();
            return SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8) + _state.Deserialize(br);
        }

        public override int Size(MessageVersion version)
        {
            // Must equal what Serialize returns: the name's UTF-8 count from GetByteCount plus 4 +
            // 2 + 1 + 4 = 11 bytes of state.
            return SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8) + DatasourceState.Length;
        }
    }
}
