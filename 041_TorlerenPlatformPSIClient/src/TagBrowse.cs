namespace Torleren.Platform.PSI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Torleren.Platform.Tasks;
    using Torleren.Platform.Logging;
    using Torleren.Platform.Transport;
    using Torleren.Platform.PSI.Interfaces.TagBrowse;

    /// <summary>
    /// This is the class for client side tag browse services.
    /// </summary>
    internal class TagBrowse : ITagBrowse
    {
        private ITaskQueue _taskQueue; // Client tag browse session task queue
        private readonly long _handle; // Client tag browse session handle
        private TagBrowseSessionState _sessionState = TagBrowseSessionState.None; // Client tag browse session state
        private TagBrowseTaskStatus _taskStatus; // Tag browse task status
        private TagBrowseReconciler _reconciler; // Tag browse result reconciler
        private IList<TagBrowseServerSession> _serverSessions = new List<TagBrowseServerSession>(); // Tag browse server sessions
        private long _taskIDGen; // Task ID generator

        /// <summary>
        /// Tag browse session connected event.
        /// </summary>
        public event TagBrowseEventHandler Connected;

        /// <summary>
        /// Tag browse session disconnected event.
        /// </summary>
        public event TagBrowseEventHandler Disconnected;

        /// <summary>
        /// Initializes a new instance of the TagBrowse class.
        /// </summary>
        /// <param name="taskQueue">The queue to process public interfaces of this sesssion.</param>
        /// <param name="handle">The client tag browsing session handle.</param>
        public TagBrowse(ITaskQueue taskQueue, long handle)
        {
            _taskQueue = taskQueue;
            _handle = handle;
        }

        /// <summary>
        /// Gets the task queue of the session.
        /// </summary>
        public ITaskQueue TaskQueue
        {
            get { return _taskQueue; }
        }

        /// <summary>
        /// Gets the session handle.
        /// </summary>
        public long Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Gets the number of existing server sessions.
        /// </summary>
        public int ServerSessions
        {
            get { return _serverSessions.Count; }
        }

        /// <summary>
        /// Gets the number of connected server sessions.
        /// </summary>
        public int ServerSessionsConnected
        {
            get
            {
                var connectedServerSessions = 0;
                foreach (var serverSession in _serverSessions)
                {
                    if (serverSession.SessionProxy.State == ConnectionState.Connected)
                    {
                        connectedServerSessions++;
                    }
                }

                return connectedServerSessions;
            }
        }

        /// <summary>
        /// Gets the next task id.
        /// </summary>
        /// <returns>The next task id.</returns>
        public long NextTaskID()
        {
            // A negative counter is reset before incrementing, so task ids are always at least 1.
            // For example, when the counter wraps from long.MaxValue to long.MinValue in unchecked
            // arithmetic, the next call resets it to 0 and returns 1.
            if (_taskIDGen < 0)
            {
                _taskIDGen = 0;
            }

            // Open, close, next batch and the automatic per-server close after LastBatch all draw
            // ids from this counter. Completion handlers compare these ids against _taskStatus to
            // match replies to the current operation.
            return (_taskIDGen += 1);
        }

        /// <summary>
        /// Adds a server session to the client session.
        /// </summary>
        /// <param name="serverSession"> The tag browsing server session.</param>
        public void AddServerSession(TagBrowseServerSession serverSession)
        {
            // Server sessions must be added before Open. OpenServerSessions only sends open
            // requests to sessions already in this list.
            _serverSessions.Add(serverSession);

            // register to the connected and disconnected events for handling
            serverSession.Connected += HandleSessionConnectedEvent;
            serverSession.Disconnected += HandleSessionDisconnectedEvent;
            // Registering with the dispatcher lets replies from this server session be routed back
            // to it. RemoveServerSession and RemoveAllServerSessions undo this step together with
            // the event unsubscriptions.
            TagBrowseDispatcher.Instance.RegisterTagBrowseSession(serverSession);
        }

        /// <summary>
        /// Gets the number of result entries in the tag browse session.
        /// </summary>
        public int RecordCount
        {
            get
            {
                // While no session is open, the reconciler is either null or left over from a
                // previous open. Only states other than None read from it.
                if (_sessionState != TagBrowseSessionState.None && _reconciler != null)
                {
                    return _reconciler.ExpectedTotal;
                }

                // A sentinel count is reported when nothing is open, so callers can tell "not
                // open" apart from an empty result of 0.
                return TagBrowseSession.InvalidRecordCount;
            }
        }

        /// <summary>
        /// Opens a tag browse session.
        /// </summary>
        /// <param name="inputArg">The open session opeartion input arguments.</param>
        /// <returns>The task object.</returns>
        public Task<TagBrowseOpenInputData, TagBrowseError> Open(TagBrowseOpenInputData inputArg)
        {
            // The task is marked for manual completion, so the caller's task stays pending until
            // the Open handler or OnInnerOpenCompleted calls Complete on it. Returning from the
            // queued method alone does not finish it.
            Task<TagBrowseOpenInputData, TagBrowseError> task = new Task<TagBrowseOpenInputData, TagBrowseError>(
                    inputArg,
                    _taskQueue,
                    this.Open);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Browse to the first record.
        /// </summary>
        /// <returns>The task object.</returns>
        public Task<TagBrowseError> First()
        {
            // The task completes manually, because First may wait for a batch fetch before it has
            // a result.
            Task<TagBrowseError> task = new Task<TagBrowseError>(
                _taskQueue,
                this.First);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Browse to the next record.
        /// </summary>
        /// <returns>The task object.</returns>
        public Task<TagBrowseError> Next()
        {
            // The task completes manually, because Next may wait for a batch fetch before it has a
            // result.
            Task<TagBrowseError> task = new Task<TagBrowseError>(
                _taskQueue,
                this.Next);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Browse to the previous record.
        /// </summary>
        /// <returns>The task object.</returns>
        public Task<TagBrowseError> Prev()
        {
            // The task completes manually like the other operations, although Prev never fetches a
            // batch and always completes on the queue pass that runs it.
            Task<TagBrowseError> task = new Task<TagBrowseError>(
                _taskQueue,
                this.Prev);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Close an opened tag browse session.
        /// </summary>
        /// <returns>The task object.</returns>
        public Task<TagBrowseError> Close()
        {
            // The task completes manually in OnInnerCloseCompleted, after every server session has
            // answered.
            Task<TagBrowseError> task = new Task<TagBrowseError>(
                _taskQueue,
                this.Close);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Searching for the specified field in the current record.
        /// </summary>
        /// <param name="fieldName">Field name to search.</param>
        /// <param name="fieldValue">Field value of the field, null if not found.</param>
        /// <returns>The error code of the operation.</returns>
        public TagBrowseError GetField(TagBrowseFieldId fieldName, out IPSIValue fieldValue)
        {
            // The out value is set before any branch, so it is null on every path that does not
            // find a field, including the NoRecord path.
            fieldValue = null;

            // Fields can be read in Busy and Error states as well as Open. They come from whatever
            // record the reconciler currently holds.
            if (_sessionState != TagBrowseSessionState.None && _reconciler != null)
            {
                return _reconciler.GetField(fieldName, ref fieldValue);
            }

            return TagBrowseError.NoRecord;
        }

        #region Internal helper methods

        /// <summary>
        /// It removes a server session from the client session.
        /// </summary>
        /// <param name="serverSession"> The tag browsing server session.</param>
        private void RemoveServerSession(TagBrowseServerSession serverSession)
        {
            // The Contains guard makes a second removal of the same session a no-op. This matters
            // because the LastBatch auto-close callback and RemoveAllServerSessions can both
            // target one session.
            if (_serverSessions.Contains(serverSession))
            {
                serverSession.Connected -= HandleSessionConnectedEvent;
                serverSession.Disconnected -= HandleSessionDisconnectedEvent;
                TagBrowseDispatcher.Instance.UnregisterTagBrowseSession(serverSession);
                _serverSessions.Remove(serverSession);
            }
        }

        /// <summary>
        /// It removes all server sessions from the client session.
        /// </summary>
        private void RemoveAllServerSessions()
        {
            // The loop only unhooks each session. The list is emptied once afterwards with Clear,
            // because removing items from a List while enumerating it with foreach throws.
            foreach (var serverSession in _serverSessions)
            {
                serverSession.Connected -= HandleSessionConnectedEvent;
                serverSession.Disconnected -= HandleSessionDisconnectedEvent;
                TagBrowseDispatcher.Instance.UnregisterTagBrowseSession(serverSession);
            }

            _serverSessions.Clear();
        }

        /// <summary>
        /// Client session open operation.
        /// </summary>
        /// <param name="task">The task.</param>
        private void Open(Task<TagBrowseOpenInputData, TagBrowseError> task)
        {
            // Open is allowed only from None. A session that ended in Error, whether from
            // validation or from a failed open, must be closed first, because Close accepts Open
            // and Error.
            if (_sessionState == TagBrowseSessionState.None)
            {
                // session state is Busy during open
                _sessionState = TagBrowseSessionState.Busy;

                // validate filter, field and sorting
                TagBrowseError error = TagBrowseValidator.Validate(task.Prop1.Filters, task.Prop1.Fields, task.Prop1.SortOrder);
                // A validation failure completes the task at once and contacts no server session.
                // The state becomes Error rather than None, so a Close is required before the next
                // Open.
                if (error == TagBrowseError.None)
                {
                    // client is the one doing comparasion based on the sortOrder 
                    _reconciler = new TagBrowseReconciler(task.Prop1.SortOrder);

                    // get task id
                    long taskID = this.NextTaskID();

                    // save the task info
                    _taskStatus = new TagBrowseTaskStatus(taskID, task, TagBrowseError.None);
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} is performing open operation #{1}", this._handle, taskID), 30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    // perform the open operation
                    var innerTask = this.InnerOpen(task, taskID);

                    // client browse service sends open request to each server session in subtask completion callback
                    innerTask.SubTaskCompleted.Register(_taskQueue, this.OnOpenServerSessionCompleted);

                    // Open operation is completed in inner task completion callback
                    innerTask.Completed.Register(_taskQueue, this.OnInnerOpenCompleted);

                    innerTask.Execute();
                }
                else
                {
                    _sessionState = TagBrowseSessionState.Error;

                    if (Logger.ShouldLog(0, TraceEventType.Warning, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} cannot be opened due to error {1}", this._handle, error), 0, TraceEventType.Warning, "TagBrowsing");
                    }

                    task.Prop2 = error;
                    task.Complete();
                }
            }
            else
            {
                // Calling Open twice, or during another operation, fails here on the queue thread
                // and does not complete the caller's task.
                throw new InvalidOperationException(string.Format("Session #{0} performed open operation with exception due to the session is {1}", this.Handle, this._sessionState));
            }
        }

        /// <summary>
        /// Performs open operation without checking the session state.
        /// </summary>
        /// <param name="task">The outer open task.</param>
        /// <param name="taskID">The task id of the new operation.</param>
        /// <returns>The inner open task.</returns>
        private ForkJoinTask<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> InnerOpen(
            Task<TagBrowseOpenInputData, TagBrowseError> task, long taskID)
        {
            ForkJoinTask<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> forkTask 
                = new ForkJoinTask<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData>(
                    new TagBrowseServerSessionOpenInputData(
                        taskID,
                        task.Prop1.Filters,
                        task.Prop1.Fields,
                        task.Prop1.SortOrder,
                        task.Prop1.UseGenericRegEx),
                    _taskQueue,
                    this.OpenServerSessions);
            return forkTask;
        }

        /// <summary>
        /// It sends open server session request to all registered server sessions.
        /// </summary>
        /// <param name="forkTask">The task.</param>
        /// <returns>The inner open task.</returns>
        private IEnumerator<ITask> OpenServerSessions(ForkJoinTask<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> forkTask)
        {
            foreach (TagBrowseServerSession serverSession in _serverSessions)
            {
                // Every registered server session is sent the same input, which carries the client
                // task id that the completion handlers check.
                var sessionOpenTask = serverSession.Open(forkTask.Prop1);

                yield return sessionOpenTask;
            }
        }

        /// <summary>
        /// Handles a open server session request completion.
        /// </summary>
        /// <param name="completedTask">The completed task.</param>
        private void OnOpenServerSessionCompleted(ITask completedTask)
        {
            Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> task
                = (Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData>)completedTask;

            // The reply must belong to the operation recorded in _taskStatus. A reply carrying any
            // other client task id is treated as an internal inconsistency and throws.
            if (_taskStatus.TaskID == task.Prop1.ClientTaskID)
            {
                if (completedTask.Exception == null)
                {
                    // Update task error according to status of all server sessions. If one fails, the overall operation fails.
                    if (_taskStatus.Error == TagBrowseError.None)
                    {
                        if (task.Prop2.Error == TagBrowseError.None)
                        {
                            // add data sources to the picklist according to the result if the task is succeeded
                            foreach (var sourceToTagsType in task.Prop2.Data)
                            {
                                // Each successful server contributes its data sources under its
                                // cluster name. This lets the reconciler tell apart results from
                                // different servers when it merges them.
                                this._reconciler.AddDataSource(sourceToTagsType, task.Prop2.ClusterName);
                            }
                        }
                        else
                        {
                            _taskStatus.Error = task.Prop2.Error;
                            return;
                        }
                    }
                }
                else
                {
                    // A subtask that threw is reported as Internal, unless an earlier error has
                    // already been recorded. Otherwise it would overwrite that earlier error.
                    _taskStatus.Error = TagBrowseError.Internal;
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Session #{0} could not complete server session open operation #{1} due to the task id does not exist", 
                    Handle, 
                    task.Prop1.ClientTaskID));
            }
        }

        /// <summary>
        /// Handles inner task completion of the open operation.
        /// </summary>
        /// <param name="completedTask">The completed task.</param>
        private void OnInnerOpenCompleted(ITask completedTask)
        {
            ForkJoinTask<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> task
                = (ForkJoinTask<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData>)completedTask;

            if (_taskStatus.TaskID == task.Prop1.ClientTaskID)
            {
                Task<TagBrowseOpenInputData, TagBrowseError> outerTask
                    = (Task<TagBrowseOpenInputData, TagBrowseError>)_taskStatus.OuterTask;

                if (completedTask.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.None)
                    {
                        // get the number of active server sessions
                        int activeSessions = 0;
                        // Only server sessions that reached Open count as active. The reconciler
                        // uses this number when it merges results, so sessions that failed or are
                        // in other states are excluded.
                        foreach (var session in _serverSessions)
                        {
                            if (session.State == TagBrowseSessionState.Ready)
                            {
                                activeSessions++;
                            }
                        }

                        // set the active server sessions to the reconciler
                        _reconciler.SetActiveSessions(activeSessions);

                        // change the state to Open if the task is completed successfully
                        _sessionState = TagBrowseSessionState.Open;
                        
                        // update outer task error
                        outerTask.Prop2 = _taskStatus.Error;
                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", string.Format("Session #{0} completed open operation #{1}", this._handle, this._taskStatus.TaskID), 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                    }
                    else
                    {
                        // change the state to Error if the task is completed with error
                        _sessionState = TagBrowseSessionState.Error;

                        outerTask.Prop2 = _taskStatus.Error;
                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", string.Format("Session #{0} completed open operation #{1} with error: {2}", this._handle, this._taskStatus.TaskID, this._taskStatus.Error), 0, TraceEventType.Error, "TagBrowsing");
                        }
                    }
                }
                else
                {
                    // change the state to Error if the task has exception
                    _sessionState = TagBrowseSessionState.Error;
                    _taskStatus.Error = TagBrowseError.Internal;

                    outerTask.Prop2 = _taskStatus.Error;
                    if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} completed open operation #{1} with exception: {2}", this._handle, this._taskStatus.TaskID, completedTask.Exception), 0, TraceEventType.Error, "TagBrowsing");
                    }
                }

                // _taskStatus is cleared before the outer task completes. Any late reply carrying
                // this id will then find no current operation.
                _taskStatus = null;
                completedTask.Completed.Unregister(this.OnInnerOpenCompleted);
                outerTask.Complete();
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Session #{0} could not complete open operation #{1} due to the task id does not exist",
                        Handle,
                        task.Prop1.ClientTaskID));
            }
        }

        /// <summary>
        /// Client session close operation.
        /// </summary>
        /// <param name="task">The task.</param>
        private void Close(Task<TagBrowseError> task)
        {
            // Close is accepted from Open and from Error, so a session left in Error by a failed
            // open, a failed batch fetch or a connection event can still be closed.
            switch (_sessionState)
            {
                case TagBrowseSessionState.Open:
                case TagBrowseSessionState.Error:
                    // session state is Busy during close
                    _sessionState = TagBrowseSessionState.Busy;

                    // get task id
                    long taskID = this.NextTaskID();

                    // save the task info
                    _taskStatus = new TagBrowseTaskStatus(taskID, task, TagBrowseError.None);
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} is performing close operation #{1}", this._handle, taskID), 30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    // perform the close operation
                    var innerTask = this.InnerClose(task, taskID);

                    // client browse service sends close request to each server session in subtask completion callback
                    innerTask.SubTaskCompleted.Register(_taskQueue, this.OnCloseServerSessionCompleted);

                    // Close operation is completed in inner task completion callback
                    innerTask.Completed.Register(_taskQueue, this.OnInnerCloseCompleted);

                    innerTask.Execute();
                    break;

                default:
                    // Closing from None or while another operation is Busy throws. It does not
                    // complete the caller's task.
                    throw new InvalidOperationException(string.Format("Session #{0} performed close operation with exception due to the session is {1}", this.Handle, this._sessionState));
            }
        }

        /// <summary>
        /// Performs close operation without checking the session state.
        /// </summary>
        /// <param name="task">The outer close task.</param>
        /// <param name="taskID">The task id of the new operation.</param>
        /// <returns>The inner close task.</returns>
        private ForkJoinTask<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> InnerClose(
            Task<TagBrowseError> task, long taskID)
        {
            ForkJoinTask<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> forkTask
                = new ForkJoinTask<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData>(
                    new TagBrowseServerSessionCloseInputData(taskID),
                    _taskQueue,
                    this.CloseServerSessions);
            return forkTask;
        }
        
        /// <summary>
        /// It sends close server session request to all registered server sessions.
        /// </summary>
        /// <param name="forkTask">The task.</param>
        /// <returns>The inner close task.</returns>
        private IEnumerator<ITask> CloseServerSessions(ForkJoinTask<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> forkTask)
        {
            foreach (TagBrowseServerSession serverSession in _serverSessions)
            {
                // Only server sessions in Open or Error are asked to close. Other server sessions
                // are skipped with a verbose log and produce no subtask.
                if (serverSession.State == TagBrowseSessionState.Ready || serverSession.State == TagBrowseSessionState.Failed)
                {
                    var sessionCloseTask = serverSession.Close(forkTask.Prop1);
                    yield return sessionCloseTask;
                }
                else
                {
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Server session #{0} could not perform close operation #{1} due to the server session is {2}", serverSession.Handle, forkTask.Prop1.ClientTaskID, serverSession.State), 30, TraceEventType.Verbose, "TagBrowsing");
                    }
                }
            }
        }

        /// <summary>
        /// Handles a close server session request completion.
        /// </summary>
        /// <param name="completedTask">The completed task.</param>
        private void OnCloseServerSessionCompleted(ITask completedTask)
        {
            Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> task
                = (Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData>)completedTask;

            if (_taskStatus.TaskID == task.Prop1.ClientTaskID)
            {
                if (completedTask.Exception == null)
                {
                    // Update task error according to status of all server sessions. If one fails, the overall operation fails.
                    if (_taskStatus.Error == TagBrowseError.None)
                    {
                        // Close has no data to collect. Only the first non-None error from a
                        // server session is kept.
                        if (task.Prop2.Error != TagBrowseError.None)
                        {
                            _taskStatus.Error = task.Prop2.Error;
                            return;
                        }
                    }
                }
                else
                {
                    _taskStatus.Error = TagBrowseError.Internal;
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Session #{0} could not complete server session close operation #{1} due to the task id does not exist",
                    Handle,
                    task.Prop1.ClientTaskID));
            }
        }

        /// <summary>
        /// Handles inner task completion of the close operation.
        /// </summary>
        /// <param name="completedTask">The completed task.</param>
        private void OnInnerCloseCompleted(ITask completedTask)
        {
            ForkJoinTask<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> task
                = (ForkJoinTask<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData>)completedTask;

            if (_taskStatus.TaskID == task.Prop1.ClientTaskID)
            {
                Task<TagBrowseError> outerTask
                    = (Task<TagBrowseError>)_taskStatus.OuterTask;

                if (completedTask.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.None)
                    {
                        // change the state to None if the task is completed successfully
                        _sessionState = TagBrowseSessionState.None;

                        // update outer task error
                        outerTask.Prop1 = _taskStatus.Error;
                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", string.Format("Session #{0} completed close operation #{1}", this._handle, this._taskStatus.TaskID), 30, TraceEventType.Verbose, "TagBrowsing");
                        }

                        // all server sessions are removed after close
                        this.RemoveAllServerSessions();
                    }
                    else
                    {
                        // change the state to Error if the task is completed with error
                        _sessionState = TagBrowseSessionState.Error;

                        outerTask.Prop1 = _taskStatus.Error;
                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", string.Format("Session #{0} completed close operation #{1} with error: {2}", this._handle, this._taskStatus.TaskID, this._taskStatus.Error), 0, TraceEventType.Error, "TagBrowsing");
                        }
                    }
                }
                else
                {
                    // change the state to Error if the task has exception
                    _sessionState = TagBrowseSessionState.Error;
                    _taskStatus.Error = TagBrowseError.Internal;

                    outerTask.Prop1 = _taskStatus.Error;
                    if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} completed close operation #{1} with exception: {2}", this._handle, this._taskStatus.TaskID, completedTask.Exception), 0, TraceEventType.Error, "TagBrowsing");
                    }
                }

                // On the close and next-batch paths, the outer task completes before _taskStatus
                // is cleared. This is the reverse of the order used in OnInnerOpenCompleted.
                completedTask.Completed.Unregister(this.OnInnerCloseCompleted);
                outerTask.Complete();
                _taskStatus = null;
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Session #{0} could not complete close operation #{1} due to the task id does not exist",
                    Handle,
                    task.Prop1.ClientTaskID));
            }
        }

        /// <summary>
        /// Client session first operation.
        /// </summary>
        /// <param name="task">The task.</param>
        private void First(Task<TagBrowseError> task)
        {
            if (_sessionState == TagBrowseSessionState.Open)
            {
                // session state is Busy during first
                _sessionState = TagBrowseSessionState.Busy;

                // Pending here means the merged records buffered so far have run out, not
                // that every server is finished. A batch fetch decides which case applies.
                TagBrowseError error = _reconciler.First();

                // get next batch if End
                if (error == TagBrowseError.Pending)
                {
                    // fetch next batch to see if there exists some more records
                    var batchTask = this.NextBatch();
                    // The delegate is declared as null first, so the lambda can refer to itself
                    // and unregister after it has run once.
                    TaskCallbackMethod<ITask> callback = null;
                    callback = completedTask =>
                        {
                            Task<TagBrowseError> sessionTask
                                = (Task<TagBrowseError>)completedTask;

                            // First is retried only when the fetch succeeded. Any failure,
                            // including a thrown exception, leaves the session in Error and passes
                            // the fetch's error to the caller.
                            if (completedTask.Exception == null && sessionTask.Prop1 == TagBrowseError.None)
                            {
                                // get record if there exists some new records from the server session
                                task.Prop1 = _reconciler.First();

                                // change the state to Open if the task is completed successfully
                                _sessionState = TagBrowseSessionState.Open;
                            }
                            else
                            {
                                // forward completed server tag browse session result for server error
                                task.Prop1 = sessionTask.Prop1;

                                // change the state to Error if the task is completed with error
                                _sessionState = TagBrowseSessionState.Error;
                            }

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing", string.Format("Session #{0} completed first operation with {1}", this._handle, task.Prop1), 30, TraceEventType.Verbose, "TagBrowsing");
                            }

                            completedTask.Completed.Unregister(callback);
                            task.Complete();
                        };

                    // The fetch task is created and run here directly, not enqueued as a separate
                    // operation. The session stays Busy throughout, which blocks every other
                    // public operation until the callback runs.
                    batchTask.Completed.Register(_taskQueue, callback);
                    batchTask.Execute();
                }
                else
                {
                    // change the state to Open if the task can be completed immediately
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} completed first operation with {1}", this._handle, error), 30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    task.Prop1 = error;
                    _sessionState = TagBrowseSessionState.Open;
                    task.Complete();
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} performed first operation with exception due to the session is {1}", this.Handle, this._sessionState));
            }
        }

        /// <summary>
        /// Client session next operation.
        /// </summary>
        /// <param name="task">The task.</param>
        private void Next(Task<TagBrowseError> task)
        {
            if (_sessionState == TagBrowseSessionState.Open)
            {
                // session state is busy during next
                _sessionState = TagBrowseSessionState.Busy;

                // Next fetches another batch only when the buffered records run out. A
                // Pending returned by the retry after the fetch is passed to the caller as
                // the final answer.
                TagBrowseError error = _reconciler.Next();
                if (error == TagBrowseError.Pending)
                {
                    var batchTask = this.NextBatch();
                    TaskCallbackMethod<ITask> callback = null;
                    callback = completedTask =>
                        {
                            Task<TagBrowseError> sessionTask
                                = (Task<TagBrowseError>)completedTask;

                            // A failed fetch moves the whole session to Error, so further First,
                            // Next or Prev calls throw until the session is closed.
                            if (completedTask.Exception == null && sessionTask.Prop1 == TagBrowseError.None)
                            {
                                // get record if there exists some new records from the server session
                                task.Prop1 = _reconciler.Next();

                                // change the state to Open if the task is completed successfully
                                _sessionState = TagBrowseSessionState.Open;
                            }
                            else
                            {
                                // forward completed server tag browse session result for server error
                                task.Prop1 = sessionTask.Prop1;

                                // change the state to Error if the task is completed with error
                                _sessionState = TagBrowseSessionState.Error;
                            }

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing", string.Format("Session #{0} completed next operation with {1}", this._handle, task.Prop1), 30, TraceEventType.Verbose, "TagBrowsing");
                            }

                            completedTask.Completed.Unregister(callback);
                            task.Complete();
                        };

                    batchTask.Completed.Register(_taskQueue, callback);
                    batchTask.Execute();
                }
                else
                {
                    // change the state to Open if the task can be completed immediately
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} completed next operation with {1}", this._handle, error), 30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    task.Prop1 = error;
                    _sessionState = TagBrowseSessionState.Open;
                    task.Complete();
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} performed next operation with exception due to the session is {1}", this.Handle, this._sessionState));
            }
        }

        /// <summary>
        /// Client session prev operation.
        /// </summary>
        /// <param name="task">The task.</param>
        private void Prev(Task<TagBrowseError> task)
        {
            if (_sessionState == TagBrowseSessionState.Open)
            {
                // session state is busy during prev
                _sessionState = TagBrowseSessionState.Busy;

                // Prev only moves within records already merged and never fetches, so it always
                // completes synchronously.
                TagBrowseError error = _reconciler.Prev();

                // change the state to Open if the task can be completed immediately
                if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                {
                    Logger.Write("TagBrowsing", string.Format("Session #{0} completed prev operation with {1}", this._handle, error), 30, TraceEventType.Verbose, "TagBrowsing");
                }

                task.Prop1 = error;
                _sessionState = TagBrowseSessionState.Open;
                task.Complete();
            }
            else
            {
                throw new InvalidOperationException(string.Format("Session #{0} performed prev operation with exception due to the session is {1}", this.Handle, this._sessionState));
            }
        }

        /// <summary>
        /// Fetches the next batch for the first and next operations.
        /// </summary>
        /// <returns>The new task object.</returns>
        private Task<TagBrowseError> NextBatch()
        {
            Task<TagBrowseError> task = new Task<TagBrowseError>(
                _taskQueue,
                this.NextBatch);
            task.CompleteManually = true;
            return task;
        }

        /// <summary>
        /// Client session next batch operation.
        /// </summary>
        /// <param name="task">The task.</param>
        private void NextBatch(Task<TagBrowseError> task)
        {
            // get task id
            long taskID = this.NextTaskID();

            // save the task info
            _taskStatus = new TagBrowseTaskStatus(taskID, task, TagBrowseError.None);
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", string.Format("Session #{0} is performing next batch operation #{1}", this._handle, taskID), 30, TraceEventType.Verbose, "TagBrowsing");
            }

            // perform the next_batch operation
            var innerTask = this.InnerNextBatch(task, taskID);

            // client browse service sends next batch request to each server session in subtask completion callback
            innerTask.SubTaskCompleted.Register(_taskQueue, this.OnServerSessionNextBatchCompleted);

            // Next batch operation is completed in inner task completion callback
            innerTask.Completed.Register(_taskQueue, this.OnInnerNextBatchCompleted);

            innerTask.Execute();
        }

        /// <summary>
        /// Performs next batch operation without checking the session state.
        /// </summary>
        /// <param name="task">The outer next batch task.</param>
        /// <param name="taskID">The task id of the new operation.</param>
        /// <returns>The inner next batch task.</returns>
        private ForkJoinTask<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> InnerNextBatch
            (Task<TagBrowseError> task, long taskID)
        {
            ForkJoinTask<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> forkTask
                = new ForkJoinTask<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData>(
                    new TagBrowseServerSessionNextBatchInputData(taskID),
                    _taskQueue,
                    this.ServerSessionsNextBatch);
            return forkTask;
        }

        /// <summary>
        /// Next batch operation of the client session to all of its server sessions.
        /// </summary>
        /// <param name="forkTask">The task.</param>
        /// <returns>The task to process.</returns>
        private IEnumerator<ITask> ServerSessionsNextBatch(
            ForkJoinTask<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> forkTask)
        {
            foreach (TagBrowseServerSession serverSession in _serverSessions)
            {
                // Only server sessions in Open are asked for more entries. Sessions that were
                // closed after their last batch, or that are in Error, are skipped.
                if (serverSession.State == TagBrowseSessionState.Ready)
                {
                    var sessionNextBatchTask = serverSession.NextBatch(forkTask.Prop1);
                    yield return sessionNextBatchTask;
                }
                else
                {
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Server session #{0} skipped next batch operation #{1} due to {2} state", serverSession.Handle, forkTask.Prop1.ClientTaskID, serverSession.State), 30, TraceEventType.Verbose, "TagBrowsing");
                    }
                }
            }
        }

        /// <summary>
        /// Handles the completed event of the server session next batch operation.
        /// </summary>
        /// <param name="completedTask">The completed task.</param>
        private void OnServerSessionNextBatchCompleted(ITask completedTask)
        {
            Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> task
                = (Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData>)completedTask;

            if (_taskStatus.TaskID == task.Prop1.ClientTaskID)
            {
                if (completedTask.Exception == null)
                {
                    // Update task error according to status of all server sessions. If one fails, the overall operation fails.
                    if (_taskStatus.Error == TagBrowseError.None)
                    {
                        // Non-critical errors, including LastBatch, still carry entries, which are
                        // merged. Any other error is recorded as the operation's error, and the
                        // entries in that reply are dropped.
                        if (TagBrowseSession.TagBrowsingErrorNonCritical(task.Prop2.Error))
                        {
                            // add server session result to the reconciler
                            TagBrowseError error = _reconciler.AddEntries(
                                task.Prop2.TagBrowseEntries,
                                task.Prop2.ClusterName,
                                task.Prop2.Error == TagBrowseError.LastBatch);
                            // An internal error from AddEntries is only logged. It does not change
                            // _taskStatus.Error, so the batch can still complete as successful.
                            if (error != TagBrowseError.None && Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing", string.Format("Session #{0} encountered an internal error while adding entries from session #{1}: {2}", this._handle, task.Prop2.Sender.Handle, error), 0, TraceEventType.Error, "TagBrowsing");
                            }

                            // the server session is completed, do automatic close, but does not need an async callback for it.
                            // a subsequent close will make sure everything is closed.
                            if (task.Prop2.Error == TagBrowseError.LastBatch)
                            {
                                // close the server session
                                long taskID = this.NextTaskID();
                                var closeTask = task.Prop2.Sender.Close(new TagBrowseServerSessionCloseInputData(taskID));

                                TaskCallbackMethod<ITask> closeTaskCallback = null;
                                closeTaskCallback = closeCompletedTask =>
                                    {
                                        // The finished server session is removed from the list
                                        // only after its close completes. Until then it is still
                                        // registered, but later batch fetches skip it unless it is
                                        // in Open.
                                        this.RemoveServerSession(task.Prop2.Sender);
                                        closeCompletedTask.Completed.Unregister(closeTaskCallback);
                                    };

                                closeTask.Completed.Register(_taskQueue, closeTaskCallback);
                                if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                                {
                                    Logger.Write("TagBrowsing", string.Format("Session #{0} is performing close server session #{1} operation #{2} due to LastBatch error", this._handle, task.Prop2.Sender.Handle, taskID), 30, TraceEventType.Verbose, "TagBrowsing");
                                }

                                // The close is enqueued rather than awaited, so the batch
                                // operation can complete without it.
                                closeTask.Enqueue();
                            }
                        }
                        else
                        {
                            _taskStatus.Error = task.Prop2.Error;
                            return;
                        }
                    }
                }
                else
                {
                    _taskStatus.Error = TagBrowseError.Internal;
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Session #{0} could not complete server session next batch operation #{1} due to the task id does not exist",
                    Handle,
                    task.Prop1.ClientTaskID));
            }
        }

        /// <summary>
        /// Handles inner task completion of the next batch operation.
        /// </summary>
        /// <param name="completedTask">The completed task.</param>
        private void OnInnerNextBatchCompleted(ITask completedTask)
        {
            ForkJoinTask<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> task
                = (ForkJoinTask<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData>)completedTask;

            if (_taskStatus.TaskID == task.Prop1.ClientTaskID)
            {
                Task<TagBrowseError> outerTask
                    = (Task<TagBrowseError>)_taskStatus.OuterTask;

                if (completedTask.Exception == null)
                {
                    if (_taskStatus.Error == TagBrowseError.None)
                    {
                        outerTask.Prop1 = _taskStatus.Error;
                        // The reconciler is told the batch is complete only when every server
                        // succeeded. The configured batch size is passed along with it.
                        this._reconciler.NextBatchComplete(ClientSettings.Default.TagBrowsingBatchSize);

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", string.Format("Session #{0} completed next batch operation #{1} with status: {2}", this._handle, this._taskStatus.TaskID, this._taskStatus.Error), 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                    }
                    else
                    {
                        // On a failed fetch, no completion is signalled to the reconciler. First
                        // and Next see the error and move the session to Error.
                        outerTask.Prop1 = _taskStatus.Error;
                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", string.Format("Session #{0} completed next batch operation #{1} with error: {2}", this._handle, this._taskStatus.TaskID, this._taskStatus.Error), 0, TraceEventType.Error, "TagBrowsing");
                        }
                    }
                }
                else
                {
                    _taskStatus.Error = TagBrowseError.Internal;
                    outerTask.Prop1 = _taskStatus.Error;
                    if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} completed next batch operation #{1} with exception: {2}", this._handle, this._taskStatus.TaskID, completedTask.Exception), 0, TraceEventType.Error, "TagBrowsing");
                    }
                }

                completedTask.Completed.Unregister(this.OnInnerNextBatchCompleted);
                outerTask.Complete();
                _taskStatus = null;
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Session #{0} could not complete next batch operation #{1} due to the task id does not exist",
                    Handle,
                    task.Prop1.ClientTaskID));
            }
        }

        /// <summary>
        /// Handles a session close session event.
        /// Shortly, it is partly synchronous.
        /// This method will be running on parent queue.
        /// Do not block here, this will block parent queue.
        /// No matter what, no parent queue activity (timers, tasks, enqueues etc) will take place during this time.
        /// Enqueue a task to the child service queue to do any non-trivial work.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        private void HandleSessionDisconnectedEvent(TagBrowseServerSession sender)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", string.Format("Session #{0} is handling disconnected event", this._handle), 30, TraceEventType.Verbose, "TagBrowsing");
            }

            switch (this._sessionState)
            {
                case TagBrowseSessionState.None:
                    // don't act if session state is not open
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} is {1}", this._handle, this._sessionState), 30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    break;
                // A disconnect during an operation is written into the current task status right
                // away. This way the operation reports ConnectionClosed even if the server
                // session's own reply never arrives or the session has already been removed.
                case TagBrowseSessionState.Busy:
                    // update the current operation error immediately as server session may be removed from
                    // server session list before error is detected.
                    if (this._taskStatus != null)
                    {
                        this._taskStatus.Error = TagBrowseError.ConnectionClosed;
                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", string.Format("The error code of the current operation #{0} is {1}", this._taskStatus.TaskID, this._taskStatus.Error), 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                    }

                    break;
                // In Open or Error, a disconnect moves the session to Error and raises
                // Disconnected. The caller then has to Close before it can Open again.
                default:
                    // Set the session state to error if any session is disconnected
                    this._sessionState = TagBrowseSessionState.Error;

                    // The handler is copied to a local first, so an unsubscribe on another thread
                    // between the null check and the call cannot cause a null invocation.
                    var handler = this.Disconnected;
                    if (handler != null)
                    {
                        handler(this);
                    }

                    break;
            }
        }

        /// <summary>
        /// It remains partly synchronous.
        /// This method will be running on parent queue. 
        /// Do not block here, this will block parent queue.
        /// No matter what, no parent queue activity (timers, tasks, enqueues etc) will take place during this time.
        /// Enqueue a task to the child service queue to do any non-trivial work.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        private void HandleSessionConnectedEvent(TagBrowseServerSession sender)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", string.Format("Session #{0} is handling connected event", this._handle), 30, TraceEventType.Verbose, "TagBrowsing");
            }

            switch (this._sessionState)
            {
                case TagBrowseSessionState.None:
                    // don't act if session state is not open
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", string.Format("Session #{0} is {1}", this._handle, this._sessionState), 30, TraceEventType.Verbose, "TagBrowsing");
                    }

                    break;
                // A reconnect during an operation also fails that operation with ConnectionClosed.
                // This happens because results gathered before the reconnect cannot be matched
                // with the server's new session.
                case TagBrowseSessionState.Busy:
                    // if an operation is in progress, let the inner task operation report the error
                    if (this._taskStatus != null)
                    {
                        this._taskStatus.Error = TagBrowseError.ConnectionClosed;
                    }
                    break;
                // A reconnect while Open or Error also moves the session to Error and raises
                // Connected. The merged cursor is no longer used, and the caller must Close and
                // reopen.
                default:
                    // Set the session state to error if any session is connected
                    this._sessionState = TagBrowseSessionState.Error;

                    var handler = this.Connected;
                    if (handler != null)
                    {
                        handler(this);
                    }

                    break;
            }
        }

        #endregion Internal helper methods
    }
}
