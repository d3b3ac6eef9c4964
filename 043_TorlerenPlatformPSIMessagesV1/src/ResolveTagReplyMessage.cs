/*
 * Carries a server's answer for one tag: the reference echoed back, the tag's hash, the datasource
 * state and name, the data type, the property ids and the staleness period. Serialize writes these
 * in that order, Deserialize reads them in the same order, and Size adds the same pieces without
 * writing. The three must therefore change together. The datasource fields share one
 * DatasourceState and travel as its fixed 11 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// A server's full answer to a resolve request: the tag's hash on that server, the state of
    /// its datasource, its data type, the ids of its properties and the staleness period of its values.
    /// </summary>
    [Serializable]
    public sealed class ResolveTagReplyMessage : BasePsiReplyMessage
    {
        private TagReference _tagReference;
        private Int64 _tagHash;
        /// <summary>
        /// Not readonly, so _state.Deserialize fills this field in place rather than a copy.
        /// </summary>
        private DatasourceState _state;
        private String _datasourceName;
        private TypeDescriptor _dataType;
        /// <summary>
        /// May be null; the list's presence byte carries the null across the wire.
        /// </summary>
        private IList<PropertyId> _properties;
        private Int32 _stalenessPeriod;

        /// <summary>
        /// Takes the datasource priority before its hash, unlike DatasourceStatusMessage, which
        /// takes hash, online flag and then priority.
        /// </summary>
        public ResolveTagReplyMessage(TagReference tagReference, Int64 tagHash, Int16 datasourcePriority, Int32 datasourceHash, Boolean datasourceOnline,
            PeerDataSourceState datasourcePeerState, String datasourceName, TypeDescriptor dataType, IList<PropertyId> properties, Int32 stalenessPeriod)
        {
            _tagReference = tagReference;
            _tagHash = tagHash;
            _state = new DatasourceState { Hash = datasourceHash, Online = datasourceOnline, Priority = datasourcePriority, PeerState = datasourcePeerState };
            _datasourceName = datasourceName;
            _dataType = dataType;
            _properties = properties;
            _stalenessPeriod = stalenessPeriod;
        }

        /// <summary>
        /// Leaves every field at its default until Deserialize fills it.
        /// </summary>
        public ResolveTagReplyMessage()
        {
        }

        public TagReference TagReference { get { return _tagReference; } }
        public Int64 TagHash { get { return _tagHash; } }
        public Int16 DatasourcePriority { get { return _state.Priority; } }
        public Int32 DatasourceHash { get { return _state.Hash; } }
        public Boolean DatasourceOnline { get { return _state.Online; } }
        public PeerDataSourceState DatasourcePeerState { get { return _state.PeerState; } }
        public String DatasourceName { get { return _datasourceName; } }
        public TypeDescriptor DataType { get { return _dataType; } }
        public IList<PropertyId> Properties { get { return _properties; } }
        public Int32 StalenessPeriod { get { return _stalenessPeriod; } }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int size = MessageSerializationHelper.SerializeTagReference(bw, _tagReference);
            bw.Write(_tagHash);
            // Adds 8 bytes of hash plus the state's fixed 4 + 2 + 1 + 4 = 11 bytes.
            size += sizeof(Int64) + _state.Serialize(bw);
            bw.Write(_datasourceName);
            size += SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8);
            // The data type has no presence byte, so it must be set before serializing.
            size += _dataType.Serialize(bw, version);
            size += MessageSerializationHelper.SerializePropertyIdList(bw, _properties);
            bw.Write(_stalenessPeriod);
            return size + sizeof(Int32);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = MessageSerializationHelper.DeserializeTagReference(br, out _tagReference);
            _tagHash = br.ReadInt64();
            size += sizeof(Int64) + _state.Deserialize(br);
            _datasourceName = br.ReadString();
            size += SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8);
            // Since no presence byte precedes the type, a descriptor is always created and read
            // into.
            _dataType = new TypeDescriptor();
            size += _dataType.Deserialize(br, version);
            size += MessageSerializationHelper.DeserializePropertyIdList(br, out _properties);
            _stalenessPeriod = br.ReadInt32();
            return size + sizeof(Int32);
        }

        public override int Size(MessageVersion version)
        {
            // With a null property list, the fixed part beyond the tag reference, name and type is
            // 8 + 11 + 1 + 4 = 24 bytes. A list of n ids replaces the 1 with 5 + 2n.
            return MessageSerializationHelper.SerializedTagReferenceLength(_tagReference) + sizeof(Int64) + DatasourceState.Length
                + SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8) + _dataType.Size(version)
                + MessageSerializationHelper.SerializedPropertyIdListLength(_properties) + sizeof(Int32);
        }
    }
}
