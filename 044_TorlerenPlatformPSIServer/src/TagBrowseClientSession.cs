/*
 * Runs one client's tag browse session on the server as a state machine that fans each client
 * request out to a list of data source sessions and answers over the session proxy. Each public
 * method only wraps a request in a task on the session's queue, and the private handler of the
 * same name checks the state, moves to Wait, records the operation in _taskStatus and starts an
 * iterative task that visits the sources one at a time. A completion handler then sets the final
 * state, builds the reply, sends it if the connection is up and completes the outer task. Open and
 * NextBatch feed results into a reconciler that merges entries and hands out pages, and NextBatch
 * goes to the sources only when the reconciler reports Pending. A Close that arrives while an
 * operation is in flight and the connection is down is held in _cachedCloseTask and run once that
 * operation finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Torleren.Platform.PSI.Messages;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI.Server
{
    /// <summary>
    /// Client browse session on PSI server
    /// </summary>
    internal class TagBrowseClientSession
    {
        /// <summary>
        /// Queue that every task and completion callback in this class is created on or registered
        /// with, so the handlers share the session's fields through this one queue.
        /// </summary>
        private ITaskQueue _taskQueue;
        /// <summary>
        /// Connection to the client. Its State decides whether replies are sent and whether a Close
        /// in Wait is cached or rejected.
        /// </summary>
        private SessionProxy _sessionProxy;

        /// <summary>
        /// Handle of this session on the server side. It is set once in the constructor and echoed
        /// in the open reply next to the client handle.
        /// </summary>
        private readonly long _serverHandle;
        /// <summary>
        /// The client's handle for this session, taken from the open request. Until an Open runs it
        /// holds TagBrowseHandle.BadHandle, and every reply carries it.
        /// </summary>
        private long _clientHandle = TagBrowseHandle.BadHandle;

        /// <summary>
        /// Closed allows Open, and a Close only while the connection is down. Open and Error allow
        /// Close. Only Open allows NextBatch. Wait means an operation is in flight, and the only
        /// request accepted then is a Close while the connection is down.
        /// </summary>
        private TagBrowseSessionState _sessionState = TagBrowseSessionState.Closed;
        /// <summary>
        /// Bookkeeping for the one operation in progress: client task ID, server task ID from
        /// NextTaskID, request message ID, the outer task to complete and the error gathered so
        /// far. Every Open, Close and data source fetch replaces it, and every callback compares
        /// its task ID against ServerTaskID before touching it.
        /// </summary>
        private TagBrowseTaskStatus _taskStatus;
        /// <summary>
        /// A Close that was accepted while the session was in Wait with the connection down. It is
        /// picked up by the next inner completion handler and set back to null before it is
        /// enqueued or completed, so it is handled once.
        /// </summary>
        private Task<TagBrowseSessionCloseRequestMessage> _cachedCloseTask;

        /// <summary>
        /// Data source sessions visited in list order by the open, close and next batch loops. It
        /// is filled through AddTagBrowse and emptied after a close ends in Closed.
        /// </summary>
        private IList<TagBrowse> _DSSessions = new List<TagBrowse>();
        /// <summary>
        /// Merges entries from the data sources and serves pages from them. A new one is made on
        /// each Open with the request's sort order, so nothing from an earlier open carries over.
        /// </summary>
        private TagBrowseReconciler _reconciler;

        /// <summary>
        /// Counter behind NextTaskID. It starts at zero, so the first ID handed out is 1.
        /// </summary>
        private long _taskIDGen;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TagBrowseClientSession"/> class.
        /// </summary>
        /// <param name="taskQueue">Server session task queue</param>
        public TagBrowseClientSession(ITaskQueue taskQueue, long serverHandle, SessionProxy sessionProxy)
        {
            _taskQueue = taskQueue;
            _serverHandle = serverHandle;
            _sessionProxy = sessionProxy;
        }

        #endregion

        #region Properties

        public ITaskQueue TaskQueue
        {
            get { return _taskQueue; }
        }

        public long Handle
        {
            get { return _serverHandle; }
        }

        public SessionProxy SessionProxy
        {
            get { return _sessionProxy; }
        }

        /// <summary>
        /// Returns the next server task ID by pre-incrementing the counter: 0 gives 1, then 2, and
        /// so on. A negative counter is reset to zero first, so the ID after that is 1 again. Every
        /// operation takes a fresh ID, which lets callbacks from an older operation be told apart
        /// from the current one.
        /// </summary>
        public long NextTaskID()
        {
            if (_taskIDGen < 0)
                _taskIDGen = 0;

            return ++_taskIDGen;
        }

        /// <summary>
        /// Adds a data source session to the list the browse loops go through. Sources added after
        /// Open are not part of the active count given to the reconciler for that open.
        /// </summary>
        public void AddTagBrowse(TagBrowse DSSession)
        {
            _DSSessions.Add(DSSession);
        }
        #endregion
        #region Session Management
        /// <summary>
        /// Wraps the request in a task bound to the private Open handler on this session's queue
        /// and returns it unstarted. CompleteManually is set, and the task is completed by
        /// OnInnerOpenCompleted through outerTask.Complete() once every data source has been
        /// visited.
        /// </summary>
        public Task<TagBrowseSessionOpenRequestMessage> Open(TagBrowseSessionOpenRequestMessage request)
        {
            Task<TagBrowseSessionOpenRequestMessage> task = new Task<TagBrowseSessionOpenRequestMessage>(request, _taskQueue, Open);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Same pattern as Open. The task is completed from OnInnerCloseCompleted, or later if the
        /// close is cached, or at once if the session is already Closed while disconnected.
        /// </summary>
        public Task<TagBrowseSessionCloseRequestMessage> Close(TagBrowseSessionCloseRequestMessage request)
        {
            Task<TagBrowseSessionCloseRequestMessage> task = new Task<TagBrowseSessionCloseRequestMessage>(request, _taskQueue, Close);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Same pattern as Open and Close. The returned task is completed by the private NextBatch
        /// handler, either at once when the reconciler can serve the page or after the data source
        /// fetch finishes.
        /// </summary>
        public Task<TagBrowseSessionNextBatchRequestMessage> NextBatch(TagBrowseSessionNextBatchRequestMessage request)
        {
            Task<TagBrowseSessionNextBatchRequestMessage> task = new Task<TagBrowseSessionNextBatchRequestMessage>(request, _taskQueue, NextBatch);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Accepts an open only from Closed; any other state, Wait included, throws. It sets up the
        /// reconciler and a new task status, builds the input data for the sources and starts the
        /// inner iterative task that opens each one.
        /// </summary>
        private void Open(Task<TagBrowseSessionOpenRequestMessage> task)
        {
            TagBrowseSessionOpenRequestMessage request = task.Prop1;
            long newTaskID;

            switch (_sessionState)
            {
                case TagBrowseSessionState.Closed:               
                    // The client handle is stored before anything can fail, so every reply for
                    // this open, error replies included, carries it.
                    _clientHandle = request.ClientHandle;
                    _sessionState = TagBrowseSessionState.Wait;

                    // Moving to Wait first makes a second Open or a NextBatch on this queue throw
                    // until the completion handler picks the final state.
                    _reconciler = new TagBrowseReconciler(request.SortOrder);

                    // The outer task is kept in the status so OnInnerOpenCompleted can complete
                    // it. request.TaskId is stored as the message ID the reply will answer.
                    newTaskID = NextTaskID();
                    _taskStatus = new TagBrowseTaskStatus(request.ClientTaskID, newTaskID, request.TaskId, task, TagBrowseError.TagBrowsingOK);

                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} is performing open operation #{1} (clientTaskID: {2})",
                                                   Handle, newTaskID, _taskStatus.ClientTaskID),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    // Filters, fields and sort order are turned into expressions once here and the
                    // same input data object goes to every data source, together with the new
                    // server task ID the callbacks check.
                    TagBrowseOpenInputData inputData = new TagBrowseOpenInputData(newTaskID,
                            TagBrowseExpressionBuilder.BuildFilterExpr(request.Filters, request.UseGenericRegEx),
                            TagBrowseExpressionBuilder.BuildFieldExpr(request.Fields),
                            TagBrowseHelper.BuildSortOrderExpr(request.SortOrder));

                    IterativeTask<TagBrowseOpenInputData, TagBrowseOpenOutputData> innerTask = InnerOpen(inputData);

                    // The completion handler is registered before Execute so it is in place before
                    // the inner task starts running.
                    innerTask.Completed.Register(_taskQueue, OnInnerOpenCompleted);
                    innerTask.Execute();

                    break;

                default:
                    throw new InvalidOperationException(string.Format("Session #{0} performed open operation with exception due to the session is {1}", Handle, _sessionState));
            }
        }

        /// <summary>
        /// Builds, without starting, the iterative task whose body is OpenDSSessions.
        /// </summary>
        private IterativeTask<TagBrowseOpenInputData, TagBrowseOpenOutputData> InnerOpen(TagBrowseOpenInputData inputData)
        {
            IterativeTask<TagBrowseOpenInputData, TagBrowseOpenOutputData> innerTask =
                new IterativeTask<TagBrowseOpenInputData, TagBrowseOpenOutputData>(inputData, _taskQueue, OpenDSSessions);

            return innerTask;
        }

        /// <summary>
        /// Iterator body of the inner open task. Each yield hands one data source's open task back
        /// to the iterative task, and the code after the yield handles that result once it is done,
        /// so sources are opened one after another in list order.
        /// </summary>
        private IEnumerator<ITask> OpenDSSessions(IterativeTask<TagBrowseOpenInputData, TagBrowseOpenOutputData> iterTask)
        {
            // The input's task ID must be the current operation's; a mismatch means the task
            // status was replaced and it throws instead of opening.
            if (_taskStatus.ServerTaskID == iterTask.Prop1.TaskID)
            {
                foreach (TagBrowse DSSession in _DSSessions)
                {
                    // Once a source has reported an error, the remaining sources are not opened
                    // and the error goes to OnInnerOpenCompleted.
                    if (_taskStatus.Error != TagBrowseError.TagBrowsingOK)
                        break;

                    Task<TagBrowseOpenInputData, TagBrowseOpenOutputData> openTask = DSSession.Open(iterTask.Prop1);

                    yield return openTask;

                    OnOpenDSSessionCompleted(openTask);
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete open operation #{1} due to the task id does not exist", Handle, iterTask.Prop1.TaskID));
            }
        }

        /// <summary>
        /// Handles one data source's open result. On success it gives the source's data, if any, to
        /// the reconciler; an error reported by the source is copied into the task status, and an
        /// exception from the task becomes TagBrowsingErrExecuteTaskException. A task ID that is
        /// not the current one throws.
        /// </summary>
        private void OnOpenDSSessionCompleted(ITask completedTask)
        {
            Task<TagBrowseOpenInputData, TagBrowseOpenOutputData> task = (Task<TagBrowseOpenInputData, TagBrowseOpenOutputData>)completedTask;

            if (_taskStatus.ServerTaskID == task.Prop1.TaskID)
            {
                if (task.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.TagBrowsingOK)
                    {
                        if (task.Prop2.Error == TagBrowseError.TagBrowsingOK)
                        {
                            // A source that returns null data is counted as opened but adds
                            // nothing to the reconciler.
                            if (task.Prop2.Data != null)
                                _reconciler.AddDataSource(task.Prop2.Data, string.Empty);

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} completed a data source open operation #{1}",
                                                   Handle, task.Prop1.TaskID),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                            }
                        }
                        else
                        {
                            // Recording the error here makes the loop in OpenDSSessions stop
                            // before the next source and makes OnInnerOpenCompleted reply with it.
                            _taskStatus.Error = task.Prop2.Error;
                            
                            if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} completed a data source open operation #{1} with error: {2}",
                                                   Handle, task.Prop1.TaskID, task.Prop2.Error),
                                     0, TraceEventType.Error, "TagBrowsing");
                            }
                        }
                    }
                    else
                    {
                        // An error from an earlier source is already recorded, so this result is
                        // neither merged nor allowed to replace that error; it is only logged.
                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed a data source open operation #{1} with exception: {2}",
                                               Handle, task.Prop1.TaskID, completedTask.Exception),
                                 0, TraceEventType.Error, "TagBrowsing");
                        }
                    }

                }
                else
                {
                    // The exception itself is not kept; only this error code reaches the reply.
                    _taskStatus.Error = TagBrowseError.TagBrowsingErrExecuteTaskException;
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete open operation #{1} due to the task id does not exist", Handle, task.Prop1.TaskID));
            }
        }

        /// <summary>
        /// Finishes an open. With no exception and no recorded error it counts the READY sources,
        /// hands the count to the reconciler, moves to Open and replies with the reconciler's
        /// counts; otherwise it moves to Error and replies with an empty count list and the error.
        /// It then sends the reply, or runs a cached close instead, and completes the client's
        /// outer task.
        /// </summary>
        private void OnInnerOpenCompleted(ITask completedTask)
        {
            IterativeTask<TagBrowseOpenInputData, TagBrowseOpenOutputData> task = (IterativeTask<TagBrowseOpenInputData, TagBrowseOpenOutputData>)completedTask;

            if (_taskStatus.ServerTaskID == task.Prop1.TaskID)
            {
                Task<TagBrowseSessionOpenRequestMessage> outerTask = (Task<TagBrowseSessionOpenRequestMessage>)_taskStatus.OuterTask;

                TagBrowseSessionOpenReplyMessage replyMessage = null;

                if (completedTask.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.TagBrowsingOK)
                    {
                        // Only sources whose own state is READY are counted. The reconciler uses
                        // this count to know how many sources feed the merge.
                        int activeDSCount = 0;
                        foreach (var DSSession in _DSSessions)
                        {
                            if (DSSession.State == TagBrowseSessionState.READY)
                                activeDSCount++;
                        }

                        // The count is set only after every source has been visited. For example,
                        // three sources where one stays in another state give a count of 2.
                        _reconciler.SetActiveSessions(activeDSCount);
                        _sessionState = TagBrowseSessionState.Open;
                        replyMessage = new TagBrowseSessionOpenReplyMessage(_taskStatus.MessageID, _clientHandle, _serverHandle, _taskStatus.ClientTaskID, _reconciler.Counts, _taskStatus.Error);

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed open operation #{1}",
                                               Handle, _taskStatus.ServerTaskID),
                                 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                    }
                    else
                    {
                        _sessionState = TagBrowseSessionState.Error;

                        // An error reply carries an empty list in place of the reconciler counts,
                        // since the reconciler may hold data from only some of the sources.
                        replyMessage = new TagBrowseSessionOpenReplyMessage(_taskStatus.MessageID, _clientHandle, _serverHandle, _taskStatus.ClientTaskID, new List<Tuple<DataSourceInfo, int>>(), _taskStatus.Error);

                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed open operation #{1} with error: {2}",
                                               Handle, _taskStatus.ServerTaskID, _taskStatus.Error),
                                 0, TraceEventType.Error, "TagBrowsing");
                        }
                    }

                }
                else
                {
                    // An exception from the inner task overrides any error a source recorded, so
                    // the reply reports TagBrowsingErrExecuteTaskException.
                    _sessionState = TagBrowseSessionState.Error;
                    _taskStatus.Error = TagBrowseError.TagBrowsingErrExecuteTaskException;
                    replyMessage = new TagBrowseSessionOpenReplyMessage(_taskStatus.MessageID, _clientHandle, _serverHandle, _taskStatus.ClientTaskID, new List<Tuple<DataSourceInfo, int>>(), _taskStatus.Error);

                    if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                             string.Format("Session #{0} completed open operation #{1} with exception: {2}",
                                           Handle, _taskStatus.ServerTaskID, completedTask.Exception),
                             0, TraceEventType.Error, "TagBrowsing");
                    }

                }

                // The reply goes out only when the connection is up and no close is waiting. With
                // a cached close the reply is dropped and the close runs; with the connection down
                // and nothing cached nothing is sent, but the state change stands.
                if (_sessionProxy.State == ConnectionState.Connected && _cachedCloseTask == null)
                {
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                             string.Format("Session #{0} performed open operation #{1} and sent reply message #{2} via {3}",
                                           Handle, _taskStatus.ServerTaskID, replyMessage.TaskId, _sessionProxy.Session.Name),
                             30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    _sessionProxy.Send(replyMessage);

                }
                else if (_cachedCloseTask != null)
                {
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                             string.Format("Session #{0} is performing close operation due to the session is {1}",
                                           Handle, _sessionState),
                             30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    // The field is cleared before enqueueing so the close, when it runs, starts
                    // with no cached close. It is enqueued rather than run here, so it runs after
                    // this handler returns and sees the final state set above, which is Open or
                    // Error and so is accepted by Close.
                    Task<TagBrowseSessionCloseRequestMessage> cachedCloseTask = _cachedCloseTask;
                    _cachedCloseTask = null;
                    cachedCloseTask.Enqueue();
                }

                // The handler is removed from the inner task and then the outer task is completed,
                // so whoever waits on the client's open task is released only after state, reply
                // and cached close have been dealt with.
                completedTask.Completed.Unregister(OnInnerOpenCompleted);
                outerTask.Complete();
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete open operation #{1} due to the task id does not exist", Handle, task.Prop1.TaskID));
            }
        }


        /// <summary>
        /// Runs or defers a close depending on the state. From Open or Error it starts closing the
        /// data sources; in Wait with the connection down it caches the task and returns without
        /// completing it; in Closed with the connection down it completes at once. Every other case
        /// throws, including Wait or Closed while connected.
        /// </summary>
        private void Close(Task<TagBrowseSessionCloseRequestMessage> task)
        {
            TagBrowseSessionCloseRequestMessage request = task.Prop1;

            switch (_sessionState)
            {
                case TagBrowseSessionState.Open:
                case TagBrowseSessionState.Error:

                    // Both Open and Error lead into the same close path, so a session whose open
                    // or next batch failed can still be closed and its sources released.
                    _sessionState = TagBrowseSessionState.Wait;

                    long newTaskID = NextTaskID();

                    _taskStatus = new TagBrowseTaskStatus(request.ClientTaskID, newTaskID, request.TaskId, task, TagBrowseError.TagBrowsingOK);

                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} is performing close operation #{1} (clientTaskID: {2})",
                                                   Handle, newTaskID, _taskStatus.ClientTaskID),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    TagBrowseCloseInputData inputData = new TagBrowseCloseInputData(newTaskID);

                    IterativeTask<TagBrowseCloseInputData, TagBrowseCloseOutputData> innerTask = InnerClose(inputData);
                    
                    innerTask.Completed.Register(_taskQueue, OnInnerCloseCompleted);
                    innerTask.Execute();

                    break;

                case TagBrowseSessionState.Wait:

                    if (_sessionProxy.State == ConnectionState.Disconnected)
                    {
                        // The task stays incomplete here. OnInnerOpenCompleted,
                        // OnInnerDataSourceNextBatchCompleted or OnInnerCloseCompleted later
                        // enqueues or completes it, depending on which operation was in flight.
                        _cachedCloseTask = task;

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} is caching close operation due to the session is {1}",
                                               Handle, _sessionState),
                                 30, TraceEventType.Verbose, "TagBrowsing");
                        }

                        break;
                    }
                    else
                        throw new InvalidOperationException(string.Format("Session #{0} performed close operation with exception due to the session is {1}", Handle, _sessionState));

                case TagBrowseSessionState.Closed:

                    // The close made on disconnect can come after the client's own close has
                    // finished but before its queued unregistering has run. It completes without
                    // running, as a cached close does on a Closed session.
                    if (_sessionProxy.State == ConnectionState.Disconnected)
                    {
                        task.Complete();
                        break;
                    }
                    else
                        throw new InvalidOperationException(string.Format("Session #{0} performed close operation with exception due to the session is {1}", Handle, _sessionState));

                default:
                    throw new InvalidOperationException(string.Format("Session #{0} performed close operation with exception due to the session is {1}", Handle, _sessionState));
            }
        }

        /// <summary>
        /// Builds, without starting, the iterative task whose body is CloseDSSessions.
        /// </summary>
        private IterativeTask<TagBrowseCloseInputData, TagBrowseCloseOutputData> InnerClose(TagBrowseCloseInputData inputData)
        {
            IterativeTask<TagBrowseCloseInputData, TagBrowseCloseOutputData> innerTask =
                new IterativeTask<TagBrowseCloseInputData, TagBrowseCloseOutputData>(inputData, _taskQueue, CloseDSSessions);

            return innerTask;
        }

        /// <summary>
        /// Iterator body of the inner close task. It closes the data sources one after another in
        /// list order, handling each result right after its task finishes, and stops at the first
        /// recorded error.
        /// </summary>
        private IEnumerator<ITask> CloseDSSessions(IterativeTask<TagBrowseCloseInputData, TagBrowseCloseOutputData> iterTask)
        {
            if (_taskStatus.ServerTaskID == iterTask.Prop1.TaskID)
            {
                foreach (var DSSession in _DSSessions)
                {
                    if (_taskStatus.Error != TagBrowseError.TagBrowsingOK)
                        break;

                    // Sources in the IDLE state are skipped and get no close task. For example, of
                    // three sources with the middle one IDLE, only the first and third are closed.
                    if (DSSession.State == TagBrowseSessionState.IDLE)
                        continue;

                    Task<TagBrowseCloseInputData, TagBrowseCloseOutputData> closeTask = DSSession.Close(iterTask.Prop1);
                    yield return closeTask;

                    OnCloseDSSessionCompleted(closeTask);
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete close operation #{1} due to the task id does not exist", Handle, iterTask.Prop1.TaskID));
            }
        }

        /// <summary>
        /// Handles one data source's close result in the same way OnOpenDSSessionCompleted handles
        /// opens, but adds nothing to the reconciler. A source error is copied into the task status
        /// and an exception becomes TagBrowsingErrExecuteTaskException; a task ID that is not the
        /// current one throws.
        /// </summary>
        private void OnCloseDSSessionCompleted(ITask completedTask)
        {
            Task<TagBrowseCloseInputData, TagBrowseCloseOutputData> task = (Task<TagBrowseCloseInputData, TagBrowseCloseOutputData>)completedTask;

            if (_taskStatus.ServerTaskID == task.Prop1.TaskID)
            {
                if (task.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.TagBrowsingOK)
                    {
                        if (task.Prop2.Error == TagBrowseError.TagBrowsingOK)
                        {
                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} completed a data source close operation #{1}",
                                                   Handle, task.Prop1.TaskID),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                            }
                        }
                        else
                        {
                            // The first source error is kept, which stops the close loop and
                            // leaves the session in Error so a later Close can try again.
                            _taskStatus.Error = task.Prop2.Error;

                            if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} completed a data source close operation #{1} with error: {2}",
                                                   Handle, task.Prop1.TaskID, task.Prop2.Error),
                                     0, TraceEventType.Error, "TagBrowsing");
                            }
                        }
                    }
                    else
                    {
                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed a data source close operation #{1} with exception: {2}",
                                               Handle, task.Prop1.TaskID, completedTask.Exception),
                                 0, TraceEventType.Error, "TagBrowsing");
                        }
                    }

                }
                else
                {
                    // As in the open path, only the error code is kept, not the exception.
                    _taskStatus.Error = TagBrowseError.TagBrowsingErrExecuteTaskException;
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete close operation #{1} due to the task id does not exist", Handle, task.Prop1.TaskID));
            }
        }

        /// <summary>
        /// Finishes a close. Success moves the session to Closed; a source error or an exception
        /// moves it to Error, where another Close is still accepted. It sends the reply when
        /// allowed, settles any cached close, completes the outer task and, once Closed, empties
        /// the data source list.
        /// </summary>
        private void OnInnerCloseCompleted(ITask completedTask)
        {
            IterativeTask<TagBrowseCloseInputData, TagBrowseCloseOutputData> task = (IterativeTask<TagBrowseCloseInputData, TagBrowseCloseOutputData>)completedTask;

            if (_taskStatus.ServerTaskID == task.Prop1.TaskID)
            {
                Task<TagBrowseSessionCloseRequestMessage> outerTask = (Task<TagBrowseSessionCloseRequestMessage>)_taskStatus.OuterTask;

                TagBrowseSessionCloseReplyMessage replyMessage = null;

                if (completedTask.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.TagBrowsingOK)
                    {
                        _sessionState = TagBrowseSessionState.Closed;

                        replyMessage = new TagBrowseSessionCloseReplyMessage(_taskStatus.MessageID, _clientHandle, _taskStatus.ClientTaskID, _taskStatus.Error);

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed close operation #{1}",
                                               Handle, task.Prop1.TaskID),
                                 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                    }
                    else
                    {
                        _sessionState = TagBrowseSessionState.Error;

                        replyMessage = new TagBrowseSessionCloseReplyMessage(_taskStatus.MessageID, _clientHandle, _taskStatus.ClientTaskID, _taskStatus.Error);

                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed close operation #{1} with error: {2}",
                                               Handle, _taskStatus.ServerTaskID, _taskStatus.Error),
                                 0, TraceEventType.Error, "TagBrowsing");
                        }
                    }

                }
                else
                {
                    _sessionState = TagBrowseSessionState.Error;
                    _taskStatus.Error = TagBrowseError.TagBrowsingErrExecuteTaskException;
                    replyMessage = new TagBrowseSessionCloseReplyMessage(_taskStatus.MessageID, _clientHandle, _taskStatus.ClientTaskID, _taskStatus.Error);

                    if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                             string.Format("Session #{0} completed close operation #{1} with exception: {2}",
                                           Handle, _taskStatus.ServerTaskID, completedTask.Exception),
                             0, TraceEventType.Error, "TagBrowsing");
                    }

                }

                // The reply needs the connection up and a client task ID other than
                // TagBrowseHandle.BadHandle; a close request carrying BadHandle as its client task
                // ID gets no reply even while connected.
                if (_sessionProxy.State == ConnectionState.Connected && _taskStatus.ClientTaskID != TagBrowseHandle.BadHandle)
                {
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                             string.Format("Session #{0} performed close operation #{1} and sent reply message #{2} via {3}",
                                           Handle, _taskStatus.ServerTaskID, replyMessage.TaskId, _sessionProxy.Session.Name),
                             30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    _sessionProxy.Send(replyMessage);
                }

                // A close cached while this close was in flight is settled here. If the session
                // is Closed, the
                // cached task is completed without running. If it is Error, the cached task is
                // enqueued so it runs again as a retry. Any other state throws.
                if (_cachedCloseTask != null)
                {
                    // The cached task is taken and the field cleared before the switch, so the
                    // retry enqueued in the Error case starts with no cached close of its own.
                    Task<TagBrowseSessionCloseRequestMessage> cachedCloseTask = _cachedCloseTask;
                    _cachedCloseTask = null;
                    switch (_sessionState)
                    {
                        case TagBrowseSessionState.Closed:

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} could not perform close operation due to the session is {1}",
                                                   Handle, _sessionState),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                            }

                            cachedCloseTask.Complete();
                            break;

                        case TagBrowseSessionState.Error:

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} is performing close operation due to the session is {1}",
                                                   Handle, _sessionState),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                            }

                            // When dequeued, the retry finds the session in Error and goes through
                            // the Open/Error path of Close, visiting the sources again.
                            cachedCloseTask.Enqueue();
                            break;

                        default:
                            throw new InvalidOperationException(string.Format("Session #{0} could not complete close operation #{1} due to the session is {2}",
                                Handle, cachedCloseTask.Prop1.TaskId, _sessionState));
                    }
                }


                // Unregistering and completing happen after the cached close is settled, so the
                // client's close task completes only once the state is final.
                completedTask.Completed.Unregister(OnInnerCloseCompleted);
                outerTask.Complete();

            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete close operation #{1} due to the task id does not exist", Handle, task.Prop1.TaskID));
            }


            // This check runs after the outer task is completed and only after a close ended in
            // Closed. The list is emptied, so a later Open on this object visits only sources
            // added afterward; a session left in Error keeps its sources for the retry.
            if (_sessionState == TagBrowseSessionState.Closed)
            {
                _DSSessions.Clear();

                // Forces a full garbage collection after the data source sessions are dropped from
                // the list.
                GC.Collect();
            }
        }

        /// <summary>
        /// Serves a page from the reconciler's merged buffer when it can. When the reconciler
        /// reports Pending, it pulls more entries from the data sources
        /// first. Accepted only in Open.
        /// </summary>
        private void NextBatch(Task<TagBrowseSessionNextBatchRequestMessage> task)
        {
            TagBrowseSessionNextBatchRequestMessage request = task.Prop1;

            switch (_sessionState)
            {
                case TagBrowseSessionState.Open:
                {
                    // Going to Wait rejects a second NextBatch, an Open, or a connected Close
                    // until this request is answered. DataSourceNextBatch depends on this, since
                    // it accepts only Wait.
                    _sessionState = TagBrowseSessionState.Wait;

                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} is performing next batch operation",
                                                   Handle),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    IList<TagBrowseEntry> batch = null;
                    // For example, with 10 entries buffered and a Count of 25, the result can be
                    // Pending, and the sources are then queried.
                    TagBrowseError getBatchResult = _reconciler.GetNextBatch(request.Count, ref batch);

                    // Pending means the buffer cannot serve this page yet. Any other result,
                    // including errors from the reconciler, is sent straight back in the reply
                    // without visiting the sources.
                    if (getBatchResult == TagBrowseError.Pending)
                    {
                        Task<TagBrowseSessionNextBatchRequestMessage> nextBatchTask = DataSourceNextBatch(request);

                        // The callback is declared as null first so the lambda can refer to itself
                        // and unregister from the fetch task before completing the client's
                        // NextBatch task.
                        TaskCallbackMethod<ITask> callback = null;
                        callback = (ITask completedTask) =>
                        {
                            completedTask.Completed.Unregister(callback);
                            task.Complete();
                        };

                        // The fetch task, not this one, becomes the task status's outer task; its
                        // completion runs the callback, which in turn completes this task, so the
                        // client's task finishes after the reply is built.
                        nextBatchTask.Completed.Register(_taskQueue, callback);
                        nextBatchTask.Execute();
                    }
                    else
                    {
                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed next operation with {1}",
                                               Handle, getBatchResult),
                                 30, TraceEventType.Verbose, "TagBrowsing");
                        }

                        // Served from the buffer, the reply uses the request's own TaskId and
                        // ClientTaskID, matching the values the fetch path stores in the task
                        // status.
                        TagBrowseSessionNextBatchReplyMessage replyMessage = new TagBrowseSessionNextBatchReplyMessage(request.TaskId, _clientHandle, request.ClientTaskID, batch, getBatchResult);

                        if (_sessionProxy.State == ConnectionState.Connected)
                        {
                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} performed next operation and sent reply message #{1} (batchSize: {2}, error: {3}) via {4}",
                                                   Handle, replyMessage.TaskId, replyMessage.TagBrowseEntries.Count, replyMessage.Error, _sessionProxy.Session.Name),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                            }

                            _sessionProxy.Send(replyMessage);
                        }

                        // The state returns to Open whether or not the reply was sent; with the
                        // connection down the page is taken from the reconciler but not delivered.
                        _sessionState = TagBrowseSessionState.Open;

                        task.Complete();

                    }
                }
                break;

                default:
                    throw new InvalidOperationException(string.Format("Session #{0} performed next batch operation with exception due to the session is {1}",
                        Handle, _sessionState));

            }

        }

        /// <summary>
        /// Get a new batch from data source resolver session
        /// </summary>
        /// <param name="request">Next batch request message</param>
        private Task<TagBrowseSessionNextBatchRequestMessage> DataSourceNextBatch(TagBrowseSessionNextBatchRequestMessage request)
        {
            // Wraps the request in a task bound to the private DataSourceNextBatch handler. It is
            // completed by OnInnerDataSourceNextBatchCompleted, whose completion then releases the
            // client's NextBatch task through the callback registered in NextBatch.
            Task<TagBrowseSessionNextBatchRequestMessage> task = new Task<TagBrowseSessionNextBatchRequestMessage>(request, _taskQueue, DataSourceNextBatch);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Pulls entries from the data sources for a page the reconciler could not yet serve. It
        /// accepts only Wait, the state NextBatch leaves behind before starting it; any other state
        /// throws.
        /// </summary>
        private void DataSourceNextBatch(Task<TagBrowseSessionNextBatchRequestMessage> task)
        {
            TagBrowseSessionNextBatchRequestMessage request = task.Prop1;

            switch (_sessionState)
            {
                case TagBrowseSessionState.Wait:
                    {
                        long newTaskID = NextTaskID();
                        // A new server task ID is taken and the status now holds this fetch task
                        // as its outer task, so the handlers below complete the fetch task and not
                        // the client's task.
                        _taskStatus = new TagBrowseTaskStatus(request.ClientTaskID, newTaskID, request.TaskId, task, TagBrowseError.TagBrowsingOK);

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                         string.Format("Session #{0} is performing next batch operation #{1} (clientTaskID: {2})",
                                                       Handle, newTaskID, _taskStatus.ClientTaskID),
                                         30, TraceEventType.Verbose, "TagBrowsing");
                        }

                        // The requested page size goes to every source along with the new task ID.
                        TagBrowseNextBatchInputData innerData = new TagBrowseNextBatchInputData(newTaskID, request.Count);

                        IterativeTask<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> innerTask = InnerDataSourceNextBatch(innerData);

                        innerTask.Completed.Register(_taskQueue, OnInnerDataSourceNextBatchCompleted);
                        innerTask.Execute();

                    }
                    break;

                default:
                    throw new InvalidOperationException(string.Format("Session #{0} performed next batch operation with exception due to the session is {1}",
                        Handle, _sessionState));

            }
        }

        /// <summary>
        /// Builds, without starting, the iterative task whose body is DSSessionsNextBatch.
        /// </summary>
        private IterativeTask<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> InnerDataSourceNextBatch(TagBrowseNextBatchInputData inputData)
        {
            IterativeTask<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> innerTask =
                new IterativeTask<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData>(inputData, _taskQueue, DSSessionsNextBatch);
            return innerTask;
        }

        /// <summary>
        /// Iterator body of the inner fetch task. Only sources in the READY state are asked for
        /// entries, one after another in list order, and the loop stops once an error is recorded.
        /// </summary>
        private IEnumerator<ITask> DSSessionsNextBatch(IterativeTask<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> iterTask)
        {
            if (_taskStatus.ServerTaskID == iterTask.Prop1.TaskID)
            {
                foreach (var DSSession in _DSSessions)
                {
                    if (_taskStatus.Error != TagBrowseError.TagBrowsingOK)
                        break;

                    if (DSSession.State != TagBrowseSessionState.READY)
                        continue;

                    Task<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> nextBatchTask = DSSession.NextBatch(iterTask.Prop1);

                    yield return nextBatchTask;

                    OnDSSessionNextBatchCompleted(nextBatchTask);

                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete close operation #{1} due to the task id does not exist", Handle, iterTask.Prop1.TaskID));
            }
        }
  
        /// <summary>
        /// Handles one data source's batch. A result that
        /// TagBrowseSession.TagBrowsingErrorNonCritical accepts is merged into the reconciler; any
        /// other error is recorded and ends the fetch. An exception becomes
        /// TagBrowsingErrExecuteTaskException, and a task ID that is not the current one throws.
        /// </summary>
        private void OnDSSessionNextBatchCompleted(ITask completedTask)
        {
            Task<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> task = (Task<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData>)completedTask;

            if (_taskStatus.ServerTaskID == task.Prop1.TaskID)
            {
                if (task.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.TagBrowsingOK)
                    {
                        if (TagBrowseSession.TagBrowsingErrorNonCritical(task.Prop2.Error))
                        {
                            // The last argument is true only for
                            // LastBatch, which tells the reconciler
                            // this source has no more entries.
                            TagBrowseError reconcileResult = _reconciler.AddEntries(task.Prop2.TagBrowseEntries,
                                                                                    string.Empty,
                                                                                    task.Prop2.Error == TagBrowseError.LastBatch);
                            // A failure while merging is only logged. It does not change the task
                            // status, so the fetch continues and the reply can still succeed.
                            if (reconcileResult != TagBrowseError.TagBrowsingOK)
                            {
                                if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                                {
                                    Logger.Write("TagBrowsing",
                                                    string.Format("Session #{0} encountered an internal error while adding new entries: {1}",
                                                       Handle, reconcileResult),
                                        0, TraceEventType.Error, "TagBrowsing");
                                }
                            }

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} completed a data source next batch operation #{1} with status: {2}",
                                                   Handle, task.Prop1.TaskID, task.Prop2.Error),
                                     30, TraceEventType.Verbose, "TagBrowsing");
                            }
                        }
                        else
                        {
                            // A critical error from a source is kept and stops the remaining
                            // sources from being asked; OnInnerDataSourceNextBatchCompleted then
                            // moves the session to Error.
                            _taskStatus.Error = task.Prop2.Error;

                            if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing",
                                     string.Format("Session #{0} completed a data source next batch operation #{1} with error: {2}",
                                                   Handle, task.Prop1.TaskID, task.Prop2.Error),
                                     0, TraceEventType.Error, "TagBrowsing");
                            }
                        }
                    }
                    else
                    {
                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed a data source next batch operation #{1} with exception: {2}",
                                               Handle, task.Prop1.TaskID, completedTask.Exception),
                                 0, TraceEventType.Error, "TagBrowsing");
                        }
                    }
                }
                else
                {
                    _taskStatus.Error = TagBrowseError.TagBrowsingErrExecuteTaskException;
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete server session next batch operation #{1} due to the task id does not exist", Handle, task.Prop1.TaskID));
            }
        }

        /// <summary>
        /// Finishes a data source fetch. On success it moves back to Open, tells the reconciler the
        /// fetch is done and asks it again for the page; on error or exception it moves to Error
        /// with an empty batch. It then sends the reply or runs a cached close, and completes the
        /// fetch task, which releases the client's NextBatch task.
        /// </summary>
        private void OnInnerDataSourceNextBatchCompleted(ITask completedTask)
        {
            IterativeTask<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> task = (IterativeTask<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData>)completedTask;

            if (_taskStatus.ServerTaskID == task.Prop1.TaskID)
            {
                Task<TagBrowseSessionNextBatchRequestMessage> outerTask = (Task<TagBrowseSessionNextBatchRequestMessage>)_taskStatus.OuterTask;

                TagBrowseSessionNextBatchReplyMessage replyMessage = null;

                if (completedTask.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.TagBrowsingOK)
                    {
                        // The state is set to Open before a cached close is enqueued below, so
                        // that close is accepted when it runs.
                        _sessionState = TagBrowseSessionState.Open;

                        // NextBatchComplete is called before GetNextBatch so the second request
                        // sees the entries gathered in this fetch. Whatever GetNextBatch returns
                        // now, Pending included, is sent as the reply's status; no second fetch is
                        // started.
                        _reconciler.NextBatchComplete(outerTask.Prop1.Count);

                        IList<TagBrowseEntry> batch = null;
                        TagBrowseError err = _reconciler.GetNextBatch(outerTask.Prop1.Count, ref batch);
                        
                        replyMessage = new TagBrowseSessionNextBatchReplyMessage(_taskStatus.MessageID, _clientHandle, _taskStatus.ClientTaskID, batch, err);

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed next batch operation #{1} with status: {2}",
                                               Handle, _taskStatus.ServerTaskID, _taskStatus.Error),
                                 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                    }
                    else
                    {
                        _sessionState = TagBrowseSessionState.Error;
                        // An error reply carries an empty entry list, so no partly merged page
                        // reaches the client.
                        replyMessage = new TagBrowseSessionNextBatchReplyMessage(_taskStatus.MessageID, _clientHandle, _taskStatus.ClientTaskID, new List<TagBrowseEntry>(), _taskStatus.Error);


                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing",
                                 string.Format("Session #{0} completed next batch operation #{1} with error: {2}",
                                               Handle, _taskStatus.ServerTaskID, _taskStatus.Error),
                                 0, TraceEventType.Error, "TagBrowsing"); 
                        }
                    }
                }
                else
                {
                    _sessionState = TagBrowseSessionState.Error;
                    _taskStatus.Error = TagBrowseError.TagBrowsingErrExecuteTaskException;
                    replyMessage = new TagBrowseSessionNextBatchReplyMessage(_taskStatus.MessageID, _clientHandle, _taskStatus.ClientTaskID, new List<TagBrowseEntry>(), _taskStatus.Error);

                    if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                             string.Format("Session #{0} completed next batch operation #{1} with exception: {2}",
                                           Handle, _taskStatus.ServerTaskID, completedTask.Exception),
                             0, TraceEventType.Error, "TagBrowsing");
                    }
                }

                // As after an open, a cached close takes priority: the reply is dropped, and the
                // close is enqueued to run after this handler with the state set above.
                if (_sessionProxy.State == ConnectionState.Connected && _cachedCloseTask == null)
                {                  
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                             string.Format("Session #{0} performed next batch operation #{1} and sent reply message #{2}  (batchSize: {3}, error: {4}) via {5}",
                                           Handle, _taskStatus.ServerTaskID, replyMessage.TaskId, replyMessage.TagBrowseEntries.Count, replyMessage.Error, _sessionProxy.Session.Name),
                             30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    _sessionProxy.Send(replyMessage);

                }
                else if (_cachedCloseTask != null)
                {
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing",
                             string.Format("Session #{0} is performing close operation due to the session is {1}",
                                           Handle, _sessionState),
                             30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    Task<TagBrowseSessionCloseRequestMessage> cachedCloseTask = _cachedCloseTask;
                    _cachedCloseTask = null;
                    cachedCloseTask.Enqueue();
                }

                completedTask.Completed.Unregister(OnInnerDataSourceNextBatchCompleted);
                // This completes the fetch task; its Completed callback, registered in NextBatch,
                // then completes the client's NextBatch task.
                outerTask.Complete();

            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} could not complete next batch operation #{1} due to the task id does not exist", Handle, task.Prop1.TaskID));
            }
        }
    }

    #endregion
}
