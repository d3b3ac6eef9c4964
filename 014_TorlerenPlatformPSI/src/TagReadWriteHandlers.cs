using Torleren.Platform.Logging;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Threading;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Reads a tag's value from its datasource; the reply goes out when the read completes. A
    /// tag that is unknown or unresolved is answered at once with a bad value.
    /// </summary>
    public sealed class TagReadHandler : BaseConnectorMessageHandler
    {
        public TagReadHandler(DataAccessFacade dataAccessFacade)
            : base(dataAccessFacade)
        {
        }

        public override BasePsiReplyMessage ProcessRequest(BasePsiRequestMessage request, BaseConnector connector, ISession session)
        {
            TagReadRequestMessage readMsg = request as TagReadRequestMessage;
            TagEntry tagEntry = DataAccessFacade.GetTagEntryByTagHash(readMsg.TagHash);
            ITag tag = tagEntry == null ? null : tagEntry.TagObject;
            if (tag == null)
            {
                return new TagReadReplyMessage(readMsg.TaskId, new TagValue(null, Quality.BadGeneral));
            }

            tag.BeginRead(readMsg.Attributes, delegate(ICancellableAsyncResult context)
            {
                TagReplySender.Send(session, new TagReadReplyMessage(readMsg.TaskId, tag.EndRead(context)));
            });
            return null;
        }
    }

    /// <summary>
    /// Writes a value to a tag through its datasource; the reply carries the write status when
    /// the write completes. A tag that is unknown or unresolved fails at once.
    /// </summary>
    public sealed class TagWriteHandler : BaseConnectorMessageHandler
    {
        public TagWriteHandler(DataAccessFacade dataAccessFacade)
            : base(dataAccessFacade)
        {
        }

        public override BasePsiReplyMessage ProcessRequest(BasePsiRequestMessage request, BaseConnector connector, ISession session)
        {
            TagWriteRequestMessage writeMsg = request as TagWriteRequestMessage;
            TagEntry tagEntry = DataAccessFacade.GetTagEntryByTagHash(writeMsg.TagHash);
            ITag tag = tagEntry == null ? null : tagEntry.TagObject;
            if (tag == null)
            {
                return new TagWriteReplyMessage(writeMsg.TaskId, new TagWriteStatus(OperationStatus.FailedInvalidTag));
            }

            tag.BeginWrite(writeMsg.Value, writeMsg.Indices, writeMsg.Attributes, delegate(ICancellableAsyncResult context)
            {
                TagReplySender.Send(session, new TagWriteReplyMessage(writeMsg.TaskId, tag.EndWrite(context)));
            }, session);
            return null;
        }
    }

    internal static class TagReplySender
    {
        internal static void Send(ISession session, BasePsiReplyMessage reply)
        {
            try
            {
                session.Send(reply);
            }
            catch (SessionException ex)
            {
                Logger.Write(ex.Message, 0, System.Diagnostics.TraceEventType.Error, Category.System);
            }
        }
    }
}
