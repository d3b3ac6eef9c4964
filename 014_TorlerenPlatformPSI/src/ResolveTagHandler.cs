/*
 * Answers a tag resolve request with the tag hash, datasource hash, priority, online status, data
 * type and properties. It first looks the reference up in the shared tag table and answers from
 * that entry when it already holds a tag object. Otherwise it asks the connector to resolve the
 * reference, then either adds a new entry with a fresh hash or stores the tag in the existing
 * entry while keeping its hash. Both paths attach the session to the datasource and the entry
 * before replying; when nothing resolves, the reply is null.
 */
using Torleren.Platform.Collections;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI
{
    public sealed class ResolveTagHandler : BaseConnectorMessageHandler
	{
		public ResolveTagHandler(DataAccessFacade dataAccessFacade)
			: base(dataAccessFacade)
		{
		}

		public override BasePsiReplyMessage ProcessRequest(BasePsiRequestMessage request, BaseConnector connector, ISession session)
		{
			BasePsiReplyMessage reply = null;
			ResolveTagRequestMessage resolveTagMsg = request as ResolveTagRequestMessage;

			short priority = 0;

			TagEntry tagObjectFromTagTable = null;
			// Priority 0 and hash -1 are placeholders that both reply paths overwrite before use.
			int datasourceHash = -1;

			// Attempt to locate the tag first.
			tagObjectFromTagTable = this.DataAccessFacade.GetTagEntryByTagReference(resolveTagMsg.Reference);

			// An entry whose tag object is null falls through to resolution, and the entry is kept
			// so that its hash can be reused.
			if (tagObjectFromTagTable != null && tagObjectFromTagTable.TagObject != null)
			{
				string datasourceName = tagObjectFromTagTable.Datasource.Name;
				priority = tagObjectFromTagTable.Datasource.Priority;
				datasourceHash = connector.GetHashCodeForDatasource(datasourceName);
				DataAccessFacade.AttachSession(tagObjectFromTagTable.Datasource, priority, datasourceHash, tagObjectFromTagTable, session);

				reply = new ResolveTagReplyMessage(resolveTagMsg.Reference,
													tagObjectFromTagTable.TagHash,
													priority,
													datasourceHash,
													tagObjectFromTagTable.Datasource.OnlineStatus,
													PeerDataSourceState.Uninitialized,
													datasourceName,
													tagObjectFromTagTable.TagObject.DataType,
                          tagObjectFromTagTable.TagObject.Properties,
                          -1);
					return reply;
			}

			// otherwise - go resolve it and add it to the tag table - NOTE:  may not have a tag object !!!!
			IDatasource datasourceObject = null;
			// The datasource hash and priority returned here are replaced below from
			// datasourceObject itself.
			ITag tag = connector.ResolveTag(resolveTagMsg.Reference, out datasourceObject, out datasourceHash, out priority);
		            
            if (tag != null)
            {
                priority = datasourceObject.Priority;
                datasourceHash = connector.GetHashCodeForDatasource(datasourceObject.Name);
                long tagHash;
                
                // Null means the table had no entry; otherwise the entry exists but has no tag
                // object yet.
                if (tagObjectFromTagTable == null)
                {
                    tagHash = TagHashGenerator.GetNextHash();

                    tagObjectFromTagTable = new TagEntry(resolveTagMsg.Reference, tagHash, datasourceObject, tag);

                    DataAccessFacade.AddTagEntryToTagTable(resolveTagMsg.Reference, tagObjectFromTagTable);
                }
                else
                {
                    // The existing hash is kept, so clients already holding it still reach this
                    // entry once the tag object is filled in.
                    tagHash = tagObjectFromTagTable.TagHash;
                    tagObjectFromTagTable.TagObject = tag;
                }
                
                DataAccessFacade.AttachSession(datasourceObject, priority, datasourceHash, tagObjectFromTagTable, session);

                reply = new ResolveTagReplyMessage(resolveTagMsg.Reference,
                                                    tagHash, 
                                                    priority,
                                                    datasourceHash,
                                                    datasourceObject.OnlineStatus, 
                                                    PeerDataSourceState.Uninitialized,
                                                    datasourceObject.Name,
                                                    tag.DataType,
                                                    tag.Properties,
                                                    -1);
            }
            else
			{
				// A warning is logged only when the reference was already in the table; in either
				// case the reply returned is null.
				if (null != tagObjectFromTagTable)
				{
					string msg = string.Format("Tag with reference {0} has been found in datasource {1} but cannot be resolved.", 
						tagObjectFromTagTable.TagReference, 
						tagObjectFromTagTable.Datasource.Name);
					Logger.Write(msg, 0, System.Diagnostics.TraceEventType.Warning, Category.System);
				}
			}

			return reply;
		}
	}
}
