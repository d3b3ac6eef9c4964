/*
 * Routes tag browse requests arriving on client sessions to per-browse server sessions, and
 * defines the data objects those sessions take in and hand back. TagBrowseDispatcher keeps a
 * two-level map from each hooked-up SessionProxy to its browse sessions, keyed by handle. An open
 * request first creates a client session through DSServer, then registers it, then runs Open.
 * Close and next-batch requests look the browse session up by server handle and pass the request
 * on. Unhooking a session closes each of its browse sessions in turn through a fork-join task, and
 * only then drops the session's map entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torleren;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI.Messages.V1;

using System.Diagnostics;

namespace Torleren.Platform.PSI.Server
{
    /// <summary>
    /// Class encapsulates the status information for a tag browse task.
    /// </summary>
    public class TagBrowseTaskStatus
    {
        /// <summary>
        /// Client task ID aka client session ID.
        /// </summary>
        public Int64 ClientTaskID { get; private set; }

        /// <summary>
        /// Server task ID.
        /// </summary>
        public Int64 ServerTaskID { get; private set; }

        /// <summary>
        /// Message ID for the current operation.
        /// </summary>
        public Int64 MessageID { get; private set; }

        /// <summary>
        /// Outer task (server) of task this class represents.
        /// </summary>
        public ITask OuterTask { get; private set; }

        /// <summary>
        /// Local error.
        /// </summary>
        public TagBrowseError Error { get; set; }

        /// <summary>
        /// Constructor for TagBrowseTaskStatus.
        /// </summary>
        public TagBrowseTaskStatus(Int64 clientTaskID, Int64 serverTaskID, Int64 messageID, ITask outerTask, TagBrowseError error)
        {
            this.ClientTaskID = clientTaskID;
            this.ServerTaskID = serverTaskID;
            this.MessageID = messageID;
            this.OuterTask = outerTask;
            // Error is the only member with a public setter, so a failure found after construction
            // can still be recorded on the same status object.
            this.Error = error;
        }
    }

    /// <summary>
    /// Class represents one member of the postfix filter expression.
    /// </summary>
    public class PostfixMember
    {
        /// <summary>
        /// Boolean to say if operation or argument type.
        /// </summary>
        public bool IsOpType { get; private set; }
        /// <summary>
        /// Operation type.
        /// </summary>
        public Operator.LogicalOp Op { get; private set; }
        /// <summary>
        /// Argument value type.
        /// </summary>
        public Func<Tag, bool> Func { get; private set; }

        /// <summary>
        /// Public constructor for postfix member.
        /// </summary>
        /// <param name="op">Operator of member.</param>
        public PostfixMember(Operator.LogicalOp op)
        {
            // An operator member leaves Func null, so readers must check IsOpType before calling
            // Func.
            IsOpType = true;
            Op = op;
        }

        /// <summary>
        /// Public constructor for postfix member.
        /// </summary>
        /// <param name="func">Predicate of member.</param>
        public PostfixMember(Func<Tag, bool> func)
        {
            // A predicate member leaves Op at its default value, so Op carries no meaning when
            // IsOpType is false.
            IsOpType = false;
            Func = func;
        }
    }

    /// <summary>
    /// Holds the parameters of an open request: the filter as a list of postfix members, the fields
    /// to return, and the sort order.
    /// </summary>
    internal class TagBrowseOpenInputData
    {
        public Int64 TaskID { get; private set; }
        public List<PostfixMember> Filters { get; private set; }
        public List<TagBrowseFieldId> Fields { get; private set; }
        /// <summary>
        /// Each pair names a sort field together with a flag; the flag is stored as given and not
        /// read here.
        /// </summary>
        public List<KeyValuePair<TagBrowseFieldId, bool>> SortOrder { get; private set; }

        public TagBrowseOpenInputData(Int64 taskID, List<PostfixMember> filters, List<TagBrowseFieldId> fields, List<KeyValuePair<TagBrowseFieldId, bool>> sortOrder)
        {
            // The lists are stored by reference, not copied, so the Fields list the caller passed
            // in is the one the loop below extends.
            this.TaskID = taskID;
            this.Filters = filters;
            this.Fields = fields;
            this.SortOrder = sortOrder;

            // Every sort field must also be a returned field, so any sort key missing from Fields
            // is appended in sort order. Example: fields [A] and sort order [(B,x),(A,y),(B,z)]
            // give Fields [A,B]. A is already present, and the second B is skipped because
            // Contains sees the B added a moment before. SortOrder and Fields must both be
            // non-null or the loop throws.
            foreach (KeyValuePair<TagBrowseFieldId, bool> pair in this.SortOrder)
            {
                if (!this.Fields.Contains(pair.Key))
                {
                    this.Fields.Add(pair.Key);
                }
            }
        }
    }

    /// <summary>
    /// Result of an open: the data source info paired with an integer, plus the error status of the
    /// operation.
    /// </summary>
    internal class TagBrowseOpenOutputData
    {
        /// <summary>
        /// Result of the task
        /// </summary>
        public Tuple<DataSourceInfo, Int32> Data { get; private set; }

        public TagBrowseError Error { get; private set; }

        public TagBrowseOpenOutputData(Tuple<DataSourceInfo, Int32> data, TagBrowseError error)
        {
            this.Data = data;
            this.Error = error;
        }
    };

    /// <summary>
    /// Input of a close operation; only the task ID is needed to find what to close.
    /// </summary>
    public class TagBrowseCloseInputData
    {
        public Int64 TaskID { get; private set; }

        public TagBrowseCloseInputData(Int64 taskID)
        {
            this.TaskID = taskID;
        }
    }

    /// <summary>
    /// Result of a close operation, which carries nothing but its error status.
    /// </summary>
    public class TagBrowseCloseOutputData
    {
        public TagBrowseError Error { get; private set; }
        public TagBrowseCloseOutputData(TagBrowseError error)
        {
            this.Error = error;
        }
    };

    public class TagBrowseNextBatchInputData
    {
        public TagBrowseNextBatchInputData(Int64 taskID, Int32 count)
        {
            this.TaskID = taskID;
            this.Count = count;
        }

        /// <summary>
        /// Id of the browsing task.
        /// </summary>
        public Int64 TaskID { get; private set; }

        /// <summary>
        /// Desired number of rows.
        /// </summary>
        public Int32 Count { get; private set; }
    }

    /// <summary>
    /// Result of a next-batch operation: the entries produced and the error status.
    /// </summary>
    public class TagBrowseNextBatchOutputData
    {
        /// <summary>
        /// The entry list is kept by reference, as passed in.
        /// </summary>
        public TagBrowseNextBatchOutputData(IList<TagBrowseEntry> tagBrowseEntries, TagBrowseError error)
        {
            this.Error = error;
            this.TagBrowseEntries = tagBrowseEntries;
        }

        /// <summary>
        /// Tag browse entries of the batch.
        /// </summary>
        public IList<TagBrowseEntry> TagBrowseEntries { get; private set; }

        /// <summary>
        /// Error
        /// </summary>
        public TagBrowseError Error { get; private set; }
    };

    /// <summary>
    /// Requests may be external but the processing is internal therefore they must be routed to the 
    /// tag browse task queue. This class is responsible for routing requests.
    /// </summary>
    internal sealed class TagBrowseDispatcher
    {
        /// <summary>
        /// Static, so one handler table is shared by every TagBrowseDispatcher instance.
        /// HookupSession pairs it with the instance when it registers on a session.
        /// </summary>
        private static MessageDispatcher<TagBrowseDispatcher> _dispatcher = new MessageDispatcher<TagBrowseDispatcher>();

        private ITaskQueue _taskQueue;
        private DSServer _DSServer;
        /// <summary>
        /// Outer key is the client session proxy; inner key is the browse session handle. A session
        /// must have an outer entry from HookupSession before any browse session can be registered
        /// under it.
        /// </summary>
        private IDictionary<SessionProxy, IDictionary<Int64, TagBrowseClientSession>> _sessionToTagBrowseMap;

        public TagBrowseDispatcher(ITaskQueue taskQueue, DSServer dsServer)
        {
            _taskQueue = taskQueue;
            _sessionToTagBrowseMap = new Dictionary<SessionProxy, IDictionary<Int64, TagBrowseClientSession>>();
            _DSServer = dsServer;
        }

        /// <summary>
        /// TagBrowse task queue.
        /// </summary>
        public ITaskQueue TaskQueue
        {
            get { return _taskQueue; } 
        }

        /// <summary>
        /// Idempotent: only the first call for a given session creates its inner map and registers
        /// the dispatcher. Later calls for the same session do nothing.
        /// </summary>
        internal void HookupSession(SessionProxy session)
        {
            IDictionary<Int64, TagBrowseClientSession> clientTagBrowseSessionMap;

            if (!_sessionToTagBrowseMap.TryGetValue(session, out clientTagBrowseSessionMap))
            {
                // Create a new set of client sessions
                clientTagBrowseSessionMap = new Dictionary<Int64, TagBrowseClientSession>();

                // Create a new client map.
                _sessionToTagBrowseMap.Add(session, clientTagBrowseSessionMap);

                // Hookup dispatcher to session
                session.RegisterMessageDispatcher(this, _dispatcher);

                if (Logger.ShouldLog((int)LogLevel.L30_Detail5, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                {
                    Logger.Write("TagBrowsing",
                        string.Format("TagBrowsing message dispatcher hooked up session {0}", session.Session.Name),
                        (int)LogLevel.L30_Detail5, TraceEventType.Verbose, "TagBrowsing");
                }
            }
        }

        /// <summary>
        /// Sessions that were never hooked up are ignored. For a known session the dispatcher is
        /// unregistered first, so no new browse requests are routed while the existing browse
        /// sessions are being closed.
        /// </summary>
        internal void UnhookSession(SessionProxy session)
        {
            if (_sessionToTagBrowseMap.ContainsKey(session))
            {

                // Unregister the dispatcher
                session.UnRegisterMessageDispatcher(_dispatcher);

                // The fork-join task drives CloseTagBrowseClientSessions on the tag browse queue.
                // That iterator reads the session's inner map, so the map entry must still exist
                // while it runs.
                ForkJoinTask<SessionProxy> forkTask = new ForkJoinTask<SessionProxy>(session, _taskQueue, CloseTagBrowseClientSessions);

                // On completion lets remove session
                forkTask.Completed.Register(_taskQueue, (ITask completedTask) =>
                    {
                        // Closed out many local TagBrowse
                        _sessionToTagBrowseMap.Remove(((ForkJoinTask<SessionProxy>)completedTask).Prop1);
                        if (Logger.ShouldLog((int)LogLevel.L30_Detail5, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                string.Format("TagBrowsing message dispatcher unhooked session {0}", session.Session.Name),
                                (int)LogLevel.L30_Detail5, TraceEventType.Verbose, "TagBrowsing");
                        }
                    });

                // Start the close out.
                forkTask.Execute();
            }           
        }

        /// <summary>
        /// Adds a browse session under its owning session, keyed by its handle. It returns true
        /// when the session is added. It throws when the handle is already registered, so handles
        /// must be unique per session. It returns false when the owning session was never hooked
        /// up.
        /// </summary>
        internal Boolean RegisterTagBrowseSession(TagBrowseClientSession tagBrowse)
        {
            Boolean registered = false;
            IDictionary<Int64, TagBrowseClientSession> clientTagBrowseSessionMap;
            if (_sessionToTagBrowseMap.TryGetValue(tagBrowse.SessionProxy, out clientTagBrowseSessionMap))
            {
                TagBrowseClientSession tagBrowseClientSession = null;
                if (!clientTagBrowseSessionMap.TryGetValue(tagBrowse.Handle, out tagBrowseClientSession))
                {
                    // Create a new tagBrowse entry entry
                    clientTagBrowseSessionMap.Add(tagBrowse.Handle, tagBrowse);
                    registered = true;

                    if (Logger.ShouldLog((int)LogLevel.L30_Detail5, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                    {
                    Logger.Write("TagBrowsing",
                                string.Format("TagBrowsing message dispatcher registered session #{0} to session {1}", 
                                tagBrowse.Handle, tagBrowse.SessionProxy.Session.Name),
                                (int)LogLevel.L30_Detail5, TraceEventType.Verbose, "TagBrowsing");
                    }
                }
                else
                {
                    // A duplicate handle raises an error instead of overwriting, so an existing
                    // browse session is never silently replaced.
                    throw new InvalidOperationException(
                        string.Format("TagBrowsing message dispatcher could not register session #{0} to session {1} due to to the session #{2} exists",
                        tagBrowse.Handle, tagBrowse.SessionProxy.Session.Name, tagBrowse.Handle));
                }
            }
            else if (Logger.ShouldLog((int)LogLevel.L0_SysFatal, System.Diagnostics.TraceEventType.Error, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing",
                            string.Format("TagBrowsing message dispatcher could not register session #{0} to session {1} due to the session {2} does not exist",
                            tagBrowse.Handle, tagBrowse.SessionProxy.Session.Name, tagBrowse.SessionProxy.Session.Name),
                            (int)LogLevel.L0_SysFatal, TraceEventType.Error, "TagBrowsing");
            }

            // False here means the owning session had no map. The value is returned whether or not
            // the error was logged, since the log call sits inside the else-if guard.
            return registered;
        }

        /// <summary>
        /// Mirror of RegisterTagBrowseSession. It removes the handle and returns true, throws if
        /// the handle is not registered under the session, and returns false if the session itself
        /// is unknown.
        /// </summary>
        internal Boolean UnregisterTagBrowseSession(TagBrowseClientSession tagBrowse)
        {
            Boolean unregistered = false;
            IDictionary<Int64, TagBrowseClientSession> clientTagBrowseSessionMap;
            if (_sessionToTagBrowseMap.TryGetValue(tagBrowse.SessionProxy, out clientTagBrowseSessionMap))
            {
                TagBrowseClientSession tagBrowseClientSession = null;
                if (clientTagBrowseSessionMap.TryGetValue(tagBrowse.Handle, out tagBrowseClientSession))
                {
                    // Remove the tagBrowse entry
                    clientTagBrowseSessionMap.Remove(tagBrowse.Handle);
                    unregistered = true;

                    if (Logger.ShouldLog((int)LogLevel.L30_Detail5, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                    {
                    Logger.Write("TagBrowsing",
                                string.Format("TagBrowsing message dispatcher unregistered session #{0} from session {1}",
                                tagBrowse.Handle, tagBrowse.SessionProxy.Session.Name),
                                (int)LogLevel.L30_Detail5, TraceEventType.Verbose, "TagBrowsing");
                    }
                }
                else
                {
                    throw new InvalidOperationException(
                        string.Format("TagBrowsing message dispatcher could not unregister session #{0} to session {1} due to to the session #{2} does not exist",
                        tagBrowse.Handle, tagBrowse.SessionProxy.Session.Name, tagBrowse.Handle));
                }
            }
            else if (Logger.ShouldLog((int)LogLevel.L0_SysFatal, System.Diagnostics.TraceEventType.Error, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing",
                            string.Format("TagBrowsing message dispatcher could not unregister session #{0} from session {1} due to the session {2} does not exist",
                            tagBrowse.Handle, tagBrowse.SessionProxy.Session.Name, tagBrowse.SessionProxy.Session.Name),
                            (int)LogLevel.L0_SysFatal, TraceEventType.Error, "TagBrowsing");
            }

            // As with registration, false comes back only when the owning session had no map, and
            // logging does not change the result.
            return unregistered;
        }

        /// <summary>
        /// Returns null when either the session or the handle is unknown. In both cases it logs at
        /// the fatal level if enabled, and callers must check for null.
        /// </summary>
        private TagBrowseClientSession LookupTagBrowse(SessionProxy session, Int64 handle)
        {
            TagBrowseClientSession browse = null;
            IDictionary<Int64, TagBrowseClientSession> clientTagBrowseSessionMap;

            if (_sessionToTagBrowseMap.TryGetValue(session, out clientTagBrowseSessionMap))
            {
                if (!clientTagBrowseSessionMap.TryGetValue(handle, out browse))
                {
                    if (Logger.ShouldLog((int)LogLevel.L0_SysFatal, System.Diagnostics.TraceEventType.Error, "TagBrowsing"))
                    {
                    Logger.Write("TagBrowsing",
                                string.Format("TagBrowsing message dispatcher could not find session #{0} on session {1} due to the handle does not exist",
                                handle, session.Session.Name),
                                (int)LogLevel.L0_SysFatal, TraceEventType.Error, "TagBrowsing");
                    }
                }
            }
            else if (Logger.ShouldLog((int)LogLevel.L0_SysFatal, System.Diagnostics.TraceEventType.Error, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing",
                            string.Format("TagBrowsing message dispatcher could not find session #{0} from session {1} due to the session {2} does not exist",
                            handle, session.Session.Name, session.Session.Name),
                            (int)LogLevel.L0_SysFatal, TraceEventType.Error, "TagBrowsing");
            }

            return browse;
        }

        /// <summary>
        /// The open request carries no server handle yet, so a new browse session is created for it
        /// instead of being looked up.
        /// </summary>
        [MessageHandler(typeof(TagBrowseSessionOpenRequestMessage))]
        private void HandleTagBrowseSessionOpenRequestMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            TagBrowseSessionOpenRequestMessage request = (TagBrowseSessionOpenRequestMessage)message;

            if (Logger.ShouldLog((int)LogLevel.L30_Detail5, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing",
                    string.Format("TagBrowsing message dispatcher received session open request message (messageID: {0}, clientHandle: {1}, clientTaskID: {2}) via {3}",
                    request.TaskId, request.ClientHandle, request.ClientTaskID, sender.Session.Name),
                    (int)LogLevel.L30_Detail5, TraceEventType.Verbose, "TagBrowsing");
            }

            // Create a tag browse session to handle request.
            Task<SessionProxy, TagBrowseClientSession> requestTask = _DSServer.CreateTagBrowseClientSession(sender);

            // On completion of request to create a client session then pass the client session the open request.
            requestTask.Completed.Register(requestTask.TaskQueue, (ITask completedTask) =>
                {
                    // Prop2 holds the newly created TagBrowseClientSession.
                    Task<SessionProxy, TagBrowseClientSession> task = (Task<SessionProxy, TagBrowseClientSession>)completedTask;

                    // Register the tagbrowse session
                    if (RegisterTagBrowseSession(task.Prop2))
                    {
                        // Open runs only after registration succeeds, so later close and
                        // next-batch requests can find the session by handle. If the owning
                        // session was unhooked in the meantime, registration returns false and the
                        // new session is never opened.
                        task.Prop2.Open(request).Enqueue();
                    }
                });

            // Enqueued after the completion handler is registered, so that handler is in place
            // before the creation task can run.
            requestTask.Enqueue();
        }

        /// <summary>
        /// Closes one browse session named by the request's server handle, then removes it from the
        /// map once the close has completed.
        /// </summary>
        [MessageHandler(typeof(TagBrowseSessionCloseRequestMessage))]
        private void HandleTagBrowseSessionCloseRequestMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            TagBrowseSessionCloseRequestMessage request = (TagBrowseSessionCloseRequestMessage)message;

            if (Logger.ShouldLog((int)LogLevel.L30_Detail5, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing",
                    string.Format("TagBrowsing message dispatcher received session close request message (messageID: {0}, clientTaskID: {1}, serverHandle: {2}) via {3}",
                    request.TaskId, request.ClientTaskID, request.ServerHandle, sender.Session.Name),
                    (int)LogLevel.L30_Detail5, TraceEventType.Verbose, "TagBrowsing");
            }

            // Lookup server handle for a session.
            TagBrowseClientSession ds = LookupTagBrowse(sender, request.ServerHandle);

            // If a session exists the pass onto that session to execute.
            if (ds != null)
            {
                // Only builds the close task; nothing runs until Enqueue below.
                Task<TagBrowseSessionCloseRequestMessage> task = ds.Close(request);

                // Unregistering waits for the close to complete, so the handle stays findable
                // while the close is in progress.
                task.Completed.Register(task.TaskQueue, (ITask closeCompletedTask) =>
                    {
                        Task<TagBrowseSessionCloseRequestMessage> closeTask = (Task<TagBrowseSessionCloseRequestMessage>)closeCompletedTask;
                        // Unregister the tagbrowse session via its proxy
                        UnregisterTagBrowseSession(ds);
                    }
                    );
                // Enqueued after the handler is registered, for the same reason as in the open
                // handler.
                task.Enqueue();
            }
            else
            {
                string msg = string.Format("Could not perform close operation due to to the session #{0} does not exist", request.ServerHandle);

                // An unknown handle is reported by throwing to the message dispatch layer, not by
                // sending a reply from here.
                throw new InvalidOperationException(msg);
            }
        }

        /// <summary>
        /// Passes a next-batch request to the browse session that owns the server handle. The
        /// session stays registered afterwards, so batches can be requested again until a close
        /// arrives.
        /// </summary>
        [MessageHandler(typeof(TagBrowseSessionNextBatchRequestMessage))]
        private void HandleTagBrowseSessionNextBatchRequestMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            TagBrowseSessionNextBatchRequestMessage request = (TagBrowseSessionNextBatchRequestMessage)message;

            if (Logger.ShouldLog((int)LogLevel.L30_Detail5, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing",
                    string.Format("TagBrowsing message dispatcher received session next batch request message (messageID: {0}, clientTaskID: {1}, serverHandle: {2}) via {3}",
                    request.TaskId, request.ClientTaskID, request.ServerHandle, sender.Session.Name),
                    (int)LogLevel.L30_Detail5, TraceEventType.Verbose, "TagBrowsing");
            }

            // Lookup server handle for a session.
            TagBrowseClientSession ds = LookupTagBrowse(sender, request.ServerHandle);

            // If a session exists the pass onto that session to execute.
            if (ds != null)
            {
                // NextBatch builds a task, and Enqueue places it on the browse session's own
                // queue.
                ds.NextBatch(request).Enqueue();
            }
            else
            {
                string msg = string.Format("Could not perform next batch operation due to to the session #{0} does not exist", request.ServerHandle);

                // Same rule as close: an unknown handle throws.
                throw new InvalidOperationException(msg);
            }
        }

        /// <summary>
        /// Iterator body of the fork-join task started by UnhookSession. It yields one close task
        /// for each browse session registered under the disconnecting session. If the session has
        /// no map it yields nothing, so the fork-join task completes with no work.
        /// </summary>
        private IEnumerator<ITask> CloseTagBrowseClientSessions(ForkJoinTask<SessionProxy> forkTask)
        {
            // Lookup the client session map.
            if (_sessionToTagBrowseMap.TryGetValue(forkTask.Prop1, out IDictionary<Int64, TagBrowseClientSession> map))
            {
                // Fork out a bunch of tasks to close the client sessions.
                foreach (TagBrowseClientSession session in map.Values)
                {
                    if (Logger.ShouldLog((int)LogLevel.L30_Detail5, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                            string.Format("Session #{0} is performing close operation due to session {1} disconnected", session.Handle, forkTask.Prop1.Session.Name),
                            (int)LogLevel.L30_Detail5, TraceEventType.Verbose, "TagBrowsing");
                    }

                    // A close without any client request behind it: the browse session's own
                    // handle is the only real value, and the other two arguments are
                    // TagBrowseHandle.BadHandle.
                    TagBrowseSessionCloseRequestMessage closeRequest = new TagBrowseSessionCloseRequestMessage(TagBrowseHandle.BadHandle, session.Handle, TagBrowseHandle.BadHandle);

                    // Browse sessions are not unregistered one by one here. The whole inner map is
                    // dropped by the completion handler in UnhookSession.
                    yield return session.Close(closeRequest);
                }
            }
        }
    }
}
