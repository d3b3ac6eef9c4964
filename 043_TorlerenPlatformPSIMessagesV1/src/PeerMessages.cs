using System;

namespace Torleren.Platform.PSI.Messages.V1
{
    // The messages of the exchange between a datasource and its peer on a redundant server.
    // Each carries only the ids of the receiving and the sending datasource.

    /// <summary>
    /// The answer to a PeerIdRequestMessage: the id of the requested datasource on this server.
    /// </summary>
    [Serializable]
    public sealed class PeerIdReplyMessage : BaseDataSourcePeerMessage
    {
        public PeerIdReplyMessage(Int32 receiver, Int32 sender) : base(receiver, sender) { }

        public PeerIdReplyMessage() { }
    }

    /// <summary>
    /// Asks the peer to send its cache of tag values.
    /// </summary>
    [Serializable]
    public sealed class RequestCacheReplicationPeerMessage : BaseDataSourcePeerMessage
    {
        public RequestCacheReplicationPeerMessage(Int32 receiver, Int32 sender) : base(receiver, sender) { }

        public RequestCacheReplicationPeerMessage() { }
    }

    /// <summary>
    /// Tells the peer that all of the cache has been sent.
    /// </summary>
    [Serializable]
    public sealed class CacheReplicationCompletionPeerMessage : BaseDataSourcePeerMessage
    {
        public CacheReplicationCompletionPeerMessage(Int32 receiver, Int32 sender) : base(receiver, sender) { }

        public CacheReplicationCompletionPeerMessage() { }
    }

    /// <summary>
    /// Tells the peer that this datasource is shutting down.
    /// </summary>
    [Serializable]
    public sealed class DataSourceShutdownMessage : BaseDataSourcePeerMessage
    {
        public DataSourceShutdownMessage(Int32 receiver, Int32 sender) : base(receiver, sender) { }

        public DataSourceShutdownMessage() { }
    }

    /// <summary>
    /// The peer's acknowledgement of a DataSourceShutdownMessage.
    /// </summary>
    [Serializable]
    public sealed class DataSourceShutdownAcknowledgeMessage : BaseDataSourcePeerMessage
    {
        public DataSourceShutdownAcknowledgeMessage(Int32 receiver, Int32 sender) : base(receiver, sender) { }

        public DataSourceShutdownAcknowledgeMessage() { }
    }
}
