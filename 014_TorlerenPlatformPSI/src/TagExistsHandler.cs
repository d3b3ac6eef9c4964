/*
 * Answers a tag-exists request. A tag already resolved in the tag table is reported with its
 * datasource's priority and the connector's hash for that datasource name; otherwise the connector
 * is asked to find it. The reply also carries the datasource's online status.
 */
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Answers whether a tag exists: a tag in the tag table, else the first dynamic-tag
    /// datasource that holds it, offers itself with its datasource's priority and id.
    /// </summary>
    public sealed class TagExistsHandler : BaseConnectorMessageHandler
    {
        public TagExistsHandler(DataAccessFacade dataAccessFacade)
            : base(dataAccessFacade)
        {
        }

        public override BasePsiReplyMessage ProcessRequest(BasePsiRequestMessage request, BaseConnector connector, ISession session)
        {
            TagExistsRequestMessage existsMsg = request as TagExistsRequestMessage;
            IDatasource datasource;
            int datasourceHash;
            short priority;

            TagEntry tagEntry = DataAccessFacade.GetTagEntryByTagReference(existsMsg.Reference);
            // An entry whose tag has not resolved falls through to the connector lookup, which
            // fills datasource, hash and priority.
            if (tagEntry != null && tagEntry.TagObject != null)
            {
                datasource = tagEntry.Datasource;
                priority = datasource.Priority;
                datasourceHash = connector.GetHashCodeForDatasource(datasource.Name);
            }
            else if (!connector.TagExists(existsMsg.Reference, out datasource, out datasourceHash, out priority))
            {
                return new TagNotExistReplyMessage(existsMsg.Reference);
            }

            // The peer state is always sent as Uninitialized.
            return new TagExistsReplyMessage(existsMsg.Reference, priority, datasourceHash, datasource.OnlineStatus, PeerDataSourceState.Uninitialized);
        }
    }
}
