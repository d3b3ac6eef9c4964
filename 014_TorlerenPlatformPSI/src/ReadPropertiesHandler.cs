using System.Collections.Generic;
using Torleren.Platform.Collections;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.Threading;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Performs read of a collection of properties from the tag object.
    /// </summary>
    internal sealed class ReadPropertiesAsyncCallbackManager
    {
        #region Constructor

        internal ReadPropertiesAsyncCallbackManager(
          AsyncPsiRequestMessage     request,
          TagEntry                   tagEntry,
          ISession             session)
        {
          _request  = request;
          _tagEntry = tagEntry;
          _session  = session;
        }
        #endregion

        #region Callback

        internal void ReadPropertiesCallback(ICancellableAsyncResult context)
        {
          // Define the quality result.
          Quality quality;

          // Make a local copy of the tag object reference.  This may have been
          // updated by an asynchronous resolve tag by the time we get the result.
          ITag tag = _tagEntry.TagObject;

          // Now end the async read properties operation.
          IList<TagProperty> properties = tag.EndReadProperties(context, out quality);

          // Construct a reply message containing the tag properties.
          ReadPropertiesReplyMessage msg = new ReadPropertiesReplyMessage(_request.TaskId, properties);

          // Now send the result back to the client session.
          try
          {
            _session.Send(msg);
          }
          catch (SessionException ex)
          {
            Logger.Write(ex.Message, 0, System.Diagnostics.TraceEventType.Error, Category.System);
          }
        }
        #endregion

        #region Private members

        private AsyncPsiRequestMessage  _request;
        private TagEntry                _tagEntry;
        private ISession          _session;

        #endregion
    }

    /// <summary>
    /// Handles performing a ReadProperties() from tag object and returning the result in a ReadPropertiesReply message.
    /// </summary>
    public sealed class ReadPropertiesHandler : BaseConnectorMessageHandler
    {
        public ReadPropertiesHandler(DataAccessFacade dataAccessFacade)
            : base(dataAccessFacade)
        {
        }

        public override BasePsiReplyMessage ProcessRequest(BasePsiRequestMessage request, BaseConnector connector, ISession session)
        {
            ReadPropertiesReplyMessage propertiesReplyMessage = null;

            ReadPropertiesRequestMessage propertiesMsg = request as ReadPropertiesRequestMessage;
            
            // locate the tag
            TagEntry tagEntry = DataAccessFacade.GetTagEntryByTagHash(propertiesMsg.TagHash);

            // is the tag actually available - I.E.  we have it in our table as well as the tag object
            if (tagEntry == null || tagEntry.TagObject == null)
            {
                // Send a reply with an empty list to indicate we couldn't find the tag.
                propertiesReplyMessage = new ReadPropertiesReplyMessage(propertiesMsg.TaskId, new List<TagProperty>());
                return propertiesReplyMessage;
            }
            else if (tagEntry != null && tagEntry.TagObject != null)
            {
                ITag tag = tagEntry.TagObject;

                // Create an async callback context.  This includes the information
                // need to complete the operation.
                ReadPropertiesAsyncCallbackManager context = 
                  new ReadPropertiesAsyncCallbackManager(propertiesMsg, tagEntry, session);

                // Perform the async read properties operation.
                tag.BeginReadProperties(propertiesMsg.PropertyIds, new CancellableAsyncCallback(context.ReadPropertiesCallback));
            }

            // Will always be null (unless exception thrown).  Actual reply results are sent via asynchronous callback.
            return propertiesReplyMessage;
        }
    }
}
