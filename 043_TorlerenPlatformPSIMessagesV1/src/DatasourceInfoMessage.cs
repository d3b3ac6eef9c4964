using System;
using System.IO;
using System.Text;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// The state of one datasource as it travels in status, exists and resolve messages: hash,
    /// priority, online flag and peer state.
    /// </summary>
    [Serializable]
    internal struct DatasourceState
    {
        public Int32 Hash;
        public Int16 Priority;
        public Boolean Online;
        public PeerDataSourceState PeerState;

        public const int Length = sizeof(Int32) + sizeof(Int16) + sizeof(Boolean) + sizeof(Int32);

        public int Serialize(BinaryWriter bw)
        {
            bw.Write(Hash);
            bw.Write(Priority);
            bw.Write(Online);
            bw.Write((Int32)PeerState);
            return Length;
        }

        public int Deserialize(BinaryReader br)
        {
            Hash = br.ReadInt32();
            Priority = br.ReadInt16();
            Online = br.ReadBoolean();
            PeerState = (PeerDataSourceState)br.ReadInt32();
            return Length;
        }
    }
}
