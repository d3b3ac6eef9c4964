/*
 * Carries a server's offer for a tag as a tag reference followed by a fixed-length datasource
 * state block (hash, online flag, priority, peer state). The constructor packs the four datasource
 * values into that block and the getters unpack them. Serialize and Deserialize walk the same two
 * parts in the same order and return the bytes they moved, and Size gives the same total without
 * writing.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// A server's offer for a tag that a client asked about: the tag exists in one of its
    /// datasources, whose state lets the client choose the best offer.
    /// </summary>
    [Serializable]
    public sealed class TagExistsReplyMessage : BasePsiReplyMessage
    {
        private TagReference _tagReference;
        private DatasourceState _state;

        public TagExistsReplyMessage(TagReference tagReference, Int16 datasourcePriority, Int32 datasourceHash, Boolean datasourceOnline, PeerDataSourceState datasourcePeerState)
        {
            _tagReference = tagReference;
            // The four datasource values travel as one block, so Size counts them with
            // DatasourceState.Length rather than value by value.
            _state = new DatasourceState { Hash = datasourceHash, Online = datasourceOnline, Priority = datasourcePriority, PeerState = datasourcePeerState };
        }

        /// <summary>
        /// Leaves both fields at their defaults for Deserialize to fill.
        /// </summary>
        public TagExistsReplyMessage()
        {
        }

        public TagReference TagReference { get { return _tagReference; } }
        public Int16 DatasourcePriority { get { return _state.Priority; } }
        public Int32 DatasourceHash { get { return _state.Hash; } }
        public Boolean DatasourceOnlineStatus { get { return _state.Online; } }
        public PeerDataSourceState DatasourcePeerState { get { return _state.PeerState; } }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            return MessageSerializationHelper.SerializeTagReference(bw, _tagReference) + _state.Serialize(bw);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            return MessageSerializationHelper.DeserializeTagReference(br, out _tagReference) + _state.Deserialize(br);
        }

        public override int Size(MessageVersion version)
        {
            return MessageSerializationHelper.SerializedTagReferenceLength(_tagReference) + DatasourceState.Length;
        }
    }
}
