/*
 * Drives one tag-browse session against a server over a shared SessionProxy, using a small state
 * machine of Closed, Busy, Ready and Failed. Each public operation returns a task whose private
 * worker checks the state, marks the session Busy and sends a request. The matching reply handler,
 * the disconnect callback passed with the request, or an immediate path then fills in the task's
 * output and completes it. A completion callback registered on the same task queue moves the state
 * on, and Busy blocks further requests until then. Connection events from the proxy reset the
 * state and raise the Connected and Disconnected events.
 */
namespace Torleren.Platform.PSI.Client
{
    using Torleren.Platform.PSI.Messages.V1;
    using Torleren.Platform.Tasks;
    using Torleren.Platform.Transport;
    using Torleren.Platform.Logging;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// A session is known by two handles. The client handle is sent with Open and checked on every
    /// reply. The server handle is learned from the open reply and sent with Close and NextBatch.
    /// </summary>
    public class TagBrowseServerSession
    {
        #region Constructors and Destructor

        /// <summary>
        /// The task queue both builds the operation tasks and runs their completion callbacks. The
        /// client handle is fixed for the session's life, while the server handle stays BadHandle
        /// until an open reply supplies one.
        /// </summary>
        public TagBrowseServerSession(ITaskQueue taskQueue, long clientHandle, string clusterName, SessionProxy sessionProxy)
        {
            _taskQueue = taskQueue;
            _clusterName = clusterName;
            _sessionProxy = sessionProxy;
            _clientHandle = clientHandle;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised only from HandleSessionDisconnectedEvent and only when no request is in flight;
        /// the session is already Closed when handlers run.
        /// </summary>
        public event TagBrowseServerSessionEventHandler Disconnected;

        /// <summary>
        /// Raised on every connected event after the state is reset to Closed, so handlers see a
        /// session that needs Open before it can browse.
        /// </summary>
        public event TagBrowseServerSessionEventHandler Connected;

        #endregion

        #region Public Properties

        public ITaskQueue TaskQueue
        {
            get
            {
                return _taskQueue;
            }
        }

        public string ClusterName
        {
            get
            {
                return _clusterName;
            }
        }

        public SessionProxy SessionProxy
        {
            get
            {
                return _sessionProxy;
            }
        }

        /// <summary>
        /// Returns the client handle, not the handle the server assigned on open.
        /// </summary>
        public long Handle
        {
            get
            {
                return _clientHandle;
            }
        }

        /// <summary>
        /// Open needs Closed, NextBatch needs Ready, and Close accepts Ready, Failed or Closed; any
        /// other state makes the worker throw.
        /// </summary>
        public TagBrowseSessionState State
        {
            get
            {
                return _sessionState;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Only builds the task; the private Open overload is its body and runs when the task
        /// executes, so nothing is sent before then.
        /// </summary>
        public Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> Open(TagBrowseServerSessionOpenInputData inputArg)
        {
            Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> task = new Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData>(inputArg, _taskQueue, new TaskMethod<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData>(this.Open));
            // The worker returns after sending without completing the task. Completion comes later
            // from an explicit Complete call in the reply handler, the disconnect callback or the
            // worker's own immediate path.
            task.CompleteManually = true;
            // OnOpenCompleted runs on the session's task queue after Complete and turns the open
            // result into the next state and the stored server handle.
            task.Completed.Register(_taskQueue, new TaskCallbackMethod<ITask>(this.OnOpenCompleted));
            return task;
        }

        /// <summary>
        /// Built the same way as Open; the private Close overload is the body and OnCloseCompleted
        /// settles the state.
        /// </summary>
        public Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> Close(TagBrowseServerSessionCloseInputData inputArg)
        {
            Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> task = new Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData>(inputArg, _taskQueue, new TaskMethod<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData>(this.Close));
            task.CompleteManually = true;
            task.Completed.Register(_taskQueue, new TaskCallbackMethod<ITask>(this.OnCloseCompleted));
            return task;
        }

        /// <summary>
        /// Built the same way as Open; each task asks the server for one batch of the size read
        /// from client settings.
        /// </summary>
        public Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> NextBatch(TagBrowseServerSessionNextBatchInputData inputArg)
        {
            Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> task = new Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData>(inputArg, _taskQueue, new TaskMethod<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData>(this.NextBatch));
            task.CompleteManually = true;
            task.Completed.Register(_taskQueue, new TaskCallbackMethod<ITask>(this.OnNextBatchCompleted));
            return task;
        }

        /// <summary>
        /// Receives the task that carried the request. The reply is applied only when this session
        /// has a real client handle, the reply names that same handle, and its ClientTaskID equals
        /// the task's. Otherwise the reply is dropped and the task stays incomplete.
        /// </summary>
        public void HandleTagBrowseSessionOpenReplyMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            TagBrowseSessionOpenReplyMessage tagBrowseSessionOpenReplyMessage = (TagBrowseSessionOpenReplyMessage)message;
            Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> task = (Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData>)originatingTask;

            // Example: with _clientHandle 7 and a task whose ClientTaskID is 3, a reply for client
            // 7 and task 4 fails the last test and changes nothing.
            if (_clientHandle != TagBrowseHandle.BadHandle && _clientHandle == tagBrowseSessionOpenReplyMessage.ClientHandle && task.Prop1.ClientTaskID == tagBrowseSessionOpenReplyMessage.ClientTaskID)
            {
                if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                {
                    Logger.Write(ModuleName, String.Format("Server session #{0} performed open operation #{1} and received reply message #{2} via {3}", _clientHandle, tagBrowseSessionOpenReplyMessage.ClientTaskID, tagBrowseSessionOpenReplyMessage.TaskId, sender.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
                }
                // Carries the server handle from the reply. OnOpenCompleted stores it when Error
                // is None or any error other than not-connected.
                task.Prop2 = new TagBrowseServerSessionOpenOutputData(tagBrowseSessionOpenReplyMessage.ServerHandle, _clusterName, tagBrowseSessionOpenReplyMessage.Data, tagBrowseSessionOpenReplyMessage.Error);
                // Completing the task fires OnOpenCompleted, which takes the session out of Busy.
                task.Complete();
            }
        }

        /// <summary>
        /// Uses the same three guards as the open reply; a close reply that fails them is ignored
        /// and the session stays Busy.
        /// </summary>
        public void HandleTagBrowseSessionCloseReplyMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            TagBrowseSessionCloseReplyMessage tagBrowseSessionCloseReplyMessage = (TagBrowseSessionCloseReplyMessage)message;
            Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> task = (Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData>)originatingTask;

            if (_clientHandle != TagBrowseHandle.BadHandle && _clientHandle == tagBrowseSessionCloseReplyMessage.ClientHandle && task.Prop1.ClientTaskID == tagBrowseSessionCloseReplyMessage.ClientTaskID)
            {
                if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                {
                    Logger.Write(ModuleName, String.Format("Server session #{0} performed close operation #{1} and received reply message #{2} via {3}", _clientHandle, tagBrowseSessionCloseReplyMessage.ClientTaskID, tagBrowseSessionCloseReplyMessage.TaskId, sender.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
                }
                // Only the reply's error is kept; OnCloseCompleted turns None into Closed.
                task.Prop2 = new TagBrowseServerSessionCloseOutputData(tagBrowseSessionCloseReplyMessage.Error);
                task.Complete();
            }
        }

        /// <summary>
        /// Uses the same three guards as the open reply, applied to a next-batch reply.
        /// </summary>
        public void HandleTagBrowseSessionNextBatchReplyMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            TagBrowseSessionNextBatchReplyMessage tagBrowseSessionNextBatchReplyMessage = (TagBrowseSessionNextBatchReplyMessage)message;
            Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> task = (Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData>)originatingTask;

            if (_clientHandle != TagBrowseHandle.BadHandle && _clientHandle == tagBrowseSessionNextBatchReplyMessage.ClientHandle && task.Prop1.ClientTaskID == tagBrowseSessionNextBatchReplyMessage.ClientTaskID)
            {
                if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                {
                    Logger.Write(ModuleName, String.Format("Server session #{0} performed next batch operation #{1} and received reply message #{2} via {3}", _clientHandle, tagBrowseSessionNextBatchReplyMessage.ClientTaskID, tagBrowseSessionNextBatchReplyMessage.TaskId, sender.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
                }
                // Passes the reply's entry list through together with this session and the cluster
                // name.
                task.Prop2 = new TagBrowseServerSessionNextBatchOutputData(this, _clusterName, tagBrowseSessionNextBatchReplyMessage.TagBrowseEntries, tagBrowseSessionNextBatchReplyMessage.Error);
                // OnNextBatchCompleted decides from the error whether another batch may be
                // requested.
                task.Complete();
            }
        }

        /// <summary>
        /// Drops an idle session to Closed and notifies listeners; a request in flight is not
        /// touched here.
        /// </summary>
        public void HandleSessionDisconnectedEvent(SessionProxy sender)
        {
            // While Busy, the disconnect callback given to SendAsyncRequest with the pending
            // request ends that operation and sets Closed, so this branch only logs.
            if (_sessionState != TagBrowseSessionState.Busy)
            {
                if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                {
                    Logger.Write(ModuleName, String.Format("Server session #{0} is handling {1} disconnected", _clientHandle, _sessionProxy.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
                }
                // Ready and Failed sessions land here too, so the server handle they held is not
                // used again until a new Open completes.
                _sessionState = TagBrowseSessionState.Closed;
                // Copying the delegate to a local before the null check means the call never
                // reaches a null handler, even if handlers are removed in between.
                var handler = Disconnected;
                if (handler != null)
                {
                    handler(this);
                }
            }
            else
            {
                // In the Busy case the state stays Busy and the pending request's callback settles
                // it.
                if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                {
                    Logger.Write(ModuleName, String.Format("Server session #{0} is handling {1} disconnected. The session is {2}", _clientHandle, _sessionProxy.Session.Name, _sessionState), LogCategory, TraceEventType.Verbose, ModuleName);
                }
            }
        }

        /// <summary>
        /// Resets the session to Closed on every connect, whatever its state, and then raises
        /// Connected.
        /// </summary>
        public void HandleSessionConnectedEvent(SessionProxy sender)
        {
            if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
            {
                Logger.Write(ModuleName, String.Format("Server session #{0} is handling {1} connected", _clientHandle, _sessionProxy.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
            }
            // A fresh connection is treated as having no open browse, so callers must Open again.
            // Until they do, NextBatch completes with OperationFailedSessionNotConnected.
            _sessionState = TagBrowseSessionState.Closed;
            var handler = Connected;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Disconnect callback given to SendAsyncRequest with the open request. It receives the
        /// originating task and finishes it as not connected.
        /// </summary>
        private void HandleDisconnectEventForTagBrowseOpen(ITask originatingTask)
        {
            Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> task = (Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData>)originatingTask;

            if (Logger.ShouldLog(LogCategory, TraceEventType.Warning, ModuleName))
            {
                Logger.Write(ModuleName, String.Format("Server session #{0} could not perform open operation #{1} due to {2} disconnected", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name), LogCategory, TraceEventType.Warning, ModuleName);
            }

            // Sets Closed directly so the session leaves Busy at once; OnOpenCompleted then sees
            // the not-connected error and sets Closed again.
            _sessionState = TagBrowseSessionState.Closed;
            // BadHandle plus an empty source list gives the failed output the same shape as a real
            // reply, so Data is an empty list rather than null.
            task.Prop2 = new TagBrowseServerSessionOpenOutputData(TagBrowseHandle.BadHandle, _clusterName, new List<Tuple<DataSourceInfo, int>>(), TagBrowseError.OperationFailedSessionNotConnected);
            task.Complete();
        }

        /// <summary>
        /// Close version of the open disconnect callback; the not-connected error makes
        /// OnCloseCompleted set Closed.
        /// </summary>
        private void HandleDisconnectEventForTagBrowseClose(ITask originatingTask)
        {
            Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> task = (Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData>)originatingTask;

            if (Logger.ShouldLog(LogCategory, TraceEventType.Warning, ModuleName))
            {
                Logger.Write(ModuleName, String.Format("Server session #{0} could not perform close operation #{1} due to {2} disconnected", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name), LogCategory, TraceEventType.Warning, ModuleName);
            }

            _sessionState = TagBrowseSessionState.Closed;
            task.Prop2 = new TagBrowseServerSessionCloseOutputData(TagBrowseError.OperationFailedSessionNotConnected);
            task.Complete();
        }

        /// <summary>
        /// NextBatch version; the batch is an empty entry list, and the not-connected error makes
        /// OnNextBatchCompleted set Closed rather than Ready.
        /// </summary>
        private void HandleDisconnectEventForTagBrowseNextBatch(ITask originatingTask)
        {
            Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> task = (Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData>)originatingTask;

            if (Logger.ShouldLog(LogCategory, TraceEventType.Warning, ModuleName))
            {
                Logger.Write(ModuleName, String.Format("Server session #{0} could not perform next batch operation #{1} due to {2} disconnected", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name), LogCategory, TraceEventType.Warning, ModuleName);
            }

            _sessionState = TagBrowseSessionState.Closed;
            task.Prop2 = new TagBrowseServerSessionNextBatchOutputData(this, _clusterName, new List<TagBrowseEntry>(), TagBrowseError.OperationFailedSessionNotConnected);
            task.Complete();
        }

        /// <summary>
        /// Body of the Open task. It needs a Closed session; any other state, Busy included, throws
        /// before anything is sent.
        /// </summary>
        private void Open(Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> task)
        {
            if (_sessionState == TagBrowseSessionState.Closed)
            {
                // A Closed session whose proxy is not Ready cannot send, so it completes at once
                // without ever becoming Busy.
                if (_sessionProxy.State == ConnectionState.Ready)
                {
                    // Busy is set before sending, so any operation started while this request is
                    // in flight is refused by its worker.
                    _sessionState = TagBrowseSessionState.Busy;
                    // Addressed by the client handle because no server handle exists yet. The
                    // ClientTaskID comes back in the reply and is what the open reply handler
                    // matches on.
                    TagBrowseSessionOpenRequestMessage tagBrowseSessionOpenRequestMessage = new TagBrowseSessionOpenRequestMessage(_sessionProxy.NextMessageId(), _clientHandle, task.Prop1.ClientTaskID, task.Prop1.Filters, task.Prop1.Fields, task.Prop1.SortOrder, task.Prop1.UseGenericRegEx);
                    // The task travels with the request so that either the reply or the disconnect
                    // callback can complete it.
                    _sessionProxy.SendAsyncRequest(tagBrowseSessionOpenRequestMessage, task, HandleDisconnectEventForTagBrowseOpen);
                    if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} performed open operation #{1} and sent request message #{2} via {3}", _clientHandle, task.Prop1.ClientTaskID, tagBrowseSessionOpenRequestMessage.TaskId, _sessionProxy.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
                    }
                }
                else
                {
                    if (Logger.ShouldLog(LogCategory, TraceEventType.Warning, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed open operation #{1} due to {2} disconnected", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name), LogCategory, TraceEventType.Warning, ModuleName);
                    }

                    // This completes with BadHandle but no error, so OnOpenCompleted
                    // takes its success branch. There BadHandle stores _serverHandle = BadHandle
                    // and leaves the state Closed rather than Ready.
                    task.Prop2 = new TagBrowseServerSessionOpenOutputData(TagBrowseHandle.BadHandle, _clusterName, new List<Tuple<DataSourceInfo, int>>(), TagBrowseError.None);
                    task.Complete();
                }
            }
            else
            {
                // If the task records this as its Exception, OnOpenCompleted sets the session to
                // Failed.
                throw new InvalidOperationException(String.Format("Server session #{0} performed open operation with exception due to the server session is {1}", Handle, _sessionState));
            }
        }

        /// <summary>
        /// Turns the finished open task into session state. Example: a reply with Error None and
        /// ServerHandle 42 stores 42 and sets Ready, while an error other than not-connected stores
        /// the returned handle and sets Failed.
        /// </summary>
        private void OnOpenCompleted(ITask completedTask)
        {
            Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData> task = (Task<TagBrowseServerSessionOpenInputData, TagBrowseServerSessionOpenOutputData>)completedTask;

            if (task.Exception == null)
            {
                if (task.Prop2.Error == TagBrowseError.None)
                {
                    // Stored before the BadHandle test, so a BadHandle result also overwrites any
                    // handle kept from an earlier open.
                    _serverHandle = task.Prop2.ServerHandle;
                    if (task.Prop2.ServerHandle != TagBrowseHandle.BadHandle)
                    {
                        _sessionState = TagBrowseSessionState.Ready;
                    }
                    else
                    {
                        _sessionState = TagBrowseSessionState.Closed;
                    }
                    if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed open operation #{1} via {2}. ServerHandle:{3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Prop2.ServerHandle), LogCategory, TraceEventType.Verbose, ModuleName);
                    }
                }
                else if (task.Prop2.Error == TagBrowseError.OperationFailedSessionNotConnected)
                {
                    // A not-connected error leaves _serverHandle as it was and the session Closed,
                    // so another Open is accepted.
                    _sessionState = TagBrowseSessionState.Closed;

                    if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed open operation #{1} via {2} with error: {3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Prop2.Error), ErrorLogCategory, TraceEventType.Error, ModuleName);
                    }
                }
                else
                {
                    // Any other error keeps the server's handle, because Close accepts Failed
                    // sessions and sends _serverHandle in its request.
                    _sessionState = TagBrowseSessionState.Failed;
                    _serverHandle = task.Prop2.ServerHandle;

                    if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed open operation #{1} via {2} with error: {3}. ServerHandle:{4}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Prop2.Error, task.Prop2.ServerHandle), ErrorLogCategory, TraceEventType.Error, ModuleName);
                    }
                }
            }
            else
            {
                // A task exception leaves _serverHandle unchanged and sets Failed; from Failed
                // only Close is accepted.
                _sessionState = TagBrowseSessionState.Failed;

                if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                {
                    Logger.Write(ModuleName, String.Format("Server session #{0} completed open operation #{1} via {2} with exception: #{3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Exception), ErrorLogCategory, TraceEventType.Error, ModuleName);
                }
            }
        }

        /// <summary>
        /// Body of the Close task; what it does depends only on the current state.
        /// </summary>
        private void Close(Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> task)
        {
            switch (_sessionState)
            {
                // Failed can be closed as well as Ready, so a session whose open or batch went
                // wrong can still send a close request.
                case TagBrowseSessionState.Ready:
                case TagBrowseSessionState.Failed:
                    {
                        _sessionState = TagBrowseSessionState.Busy;
                        // Names the server handle from the open reply; the close reply is still
                        // matched on the client handle and ClientTaskID.
                        TagBrowseSessionCloseRequestMessage tagBrowseSessionCloseRequestMessage = new TagBrowseSessionCloseRequestMessage(_sessionProxy.NextMessageId(), _serverHandle, task.Prop1.ClientTaskID);
                        _sessionProxy.SendAsyncRequest(tagBrowseSessionCloseRequestMessage, task, HandleDisconnectEventForTagBrowseClose);
                        if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                        {
                            Logger.Write(ModuleName, String.Format("Server session #{0} performed close operation #{1} and sent request message #{2} via {3}", _clientHandle, task.Prop1.ClientTaskID, tagBrowseSessionCloseRequestMessage.TaskId, _sessionProxy.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
                        }
                    }
                    break;
                // Closing a session that is already Closed sends nothing and succeeds at once with
                // no error.
                case TagBrowseSessionState.Closed:
                    {
                        if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                        {
                            Logger.Write(ModuleName, String.Format("Server session #{0} completed close operation #{1} with {2} due to the server session is {3}", _clientHandle, task.Prop1.ClientTaskID, TagBrowseError.None, _sessionState), LogCategory, TraceEventType.Verbose, ModuleName);
                        }

                        task.Prop2 = new TagBrowseServerSessionCloseOutputData(TagBrowseError.None);
                        task.Complete();
                    }
                    break;
                // Busy lands here, so a Close issued while another request is in flight throws.
                default:
                    throw new InvalidOperationException(String.Format("Server session #{0} performed close operation with exception due to the server session is {1}", Handle, _sessionState));
            }
        }

        /// <summary>
        /// Example: a not-connected close still ends Closed, while any other error or an exception
        /// ends Failed, from which Close can be tried again.
        /// </summary>
        private void OnCloseCompleted(ITask completedTask)
        {
            Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData> task = (Task<TagBrowseServerSessionCloseInputData, TagBrowseServerSessionCloseOutputData>)completedTask;

            if (task.Exception == null)
            {
                if (task.Prop2.Error == TagBrowseError.None)
                {
                    _sessionState = TagBrowseSessionState.Closed;

                    if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed close operation #{1} via {2}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
                    }
                }
                else if (task.Prop2.Error == TagBrowseError.OperationFailedSessionNotConnected)
                {
                    _sessionState = TagBrowseSessionState.Closed;

                    if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed close operation #{1} via {2} with error: {3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Prop2.Error), ErrorLogCategory, TraceEventType.Error, ModuleName);
                    }
                }
                else
                {
                    _sessionState = TagBrowseSessionState.Failed;

                    if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed close operation #{1} via {2} with error: {3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Prop2.Error), ErrorLogCategory, TraceEventType.Error, ModuleName);
                    }
                }
            }
            else
            {
                _sessionState = TagBrowseSessionState.Failed;

                if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                {
                    Logger.Write(ModuleName, String.Format("Server session #{0} completed close operation #{1} via {2} with exception: #{3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Exception), ErrorLogCategory, TraceEventType.Error, ModuleName);
                }
            }
        }

        /// <summary>
        /// Body of the NextBatch task; only a Ready session sends a request.
        /// </summary>
        private void NextBatch(Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> task)
        {
            switch (_sessionState)
            {
                case TagBrowseSessionState.Ready:
                    {
                        _sessionState = TagBrowseSessionState.Busy;
                        // Asks for _batchSize entries under the stored server handle; the reply
                        // handler matches the answer by client handle and ClientTaskID.
                        TagBrowseSessionNextBatchRequestMessage tagBrowseSessionNextBatchRequestMessage = new TagBrowseSessionNextBatchRequestMessage(_sessionProxy.NextMessageId(), _serverHandle, task.Prop1.ClientTaskID, _batchSize);
                        _sessionProxy.SendAsyncRequest(tagBrowseSessionNextBatchRequestMessage, task, HandleDisconnectEventForTagBrowseNextBatch);
                        if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                        {
                            Logger.Write(ModuleName, String.Format("Server session #{0} performed next batch operation #{1} and sent request message #{2} via {3}", _clientHandle, task.Prop1.ClientTaskID, tagBrowseSessionNextBatchRequestMessage.TaskId, _sessionProxy.Session.Name), LogCategory, TraceEventType.Verbose, ModuleName);
                        }
                    }
                    break;
                // A Closed session completes at once with not-connected and an empty list, and
                // OnNextBatchCompleted keeps it Closed.
                case TagBrowseSessionState.Closed:
                    {
                        if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                        {
                            Logger.Write(ModuleName, String.Format("Server session #{0} completed next batch operation #{1} with {2} due to the server session is {3}", _clientHandle, task.Prop1.ClientTaskID, TagBrowseError.OperationFailedSessionNotConnected, _sessionState), LogCategory, TraceEventType.Verbose, ModuleName);
                        }

                        task.Prop2 = new TagBrowseServerSessionNextBatchOutputData(this, _clusterName, new List<TagBrowseEntry>(), TagBrowseError.OperationFailedSessionNotConnected);
                        task.Complete();
                    }
                    break;
                // Busy and Failed both throw here, so a Failed session must be closed and reopened
                // before it can browse again.
                default:
                    throw new InvalidOperationException(String.Format("Server session #{0} performed next batch operation with exception due to the server session is {1}", Handle, _sessionState));
            }
        }

        /// <summary>
        /// Decides from the batch result whether the session may fetch again.
        /// </summary>
        private void OnNextBatchCompleted(ITask completedTask)
        {
            Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData> task = (Task<TagBrowseServerSessionNextBatchInputData, TagBrowseServerSessionNextBatchOutputData>)completedTask;

            if (task.Exception == null)
            {
                // The non-critical test runs first, so any error it accepts returns the session to
                // Ready; the not-connected branch only sees errors that test rejects.
                if (TagBrowseSession.TagBrowsingErrorNonCritical(task.Prop2.Error))
                {
                    if (Logger.ShouldLog(LogCategory, TraceEventType.Verbose, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed next batch operation #{1} via {2}. Count:{3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Prop2.TagBrowseEntries.Count), LogCategory, TraceEventType.Verbose, ModuleName);
                    }
                    _sessionState = TagBrowseSessionState.Ready;
                }
                else if (task.Prop2.Error == TagBrowseError.OperationFailedSessionNotConnected)
                {
                    // A not-connected error sets Closed, so the caller must Open again before
                    // asking for another batch.
                    _sessionState = TagBrowseSessionState.Closed;

                    if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed next batch operation #{1} via {2} with error: {3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Prop2.Error), ErrorLogCategory, TraceEventType.Error, ModuleName);
                    }
                }
                else
                {
                    // Any other error sets Failed; from there Open and NextBatch throw and only
                    // Close is accepted.
                    _sessionState = TagBrowseSessionState.Failed;

                    if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                    {
                        Logger.Write(ModuleName, String.Format("Server session #{0} completed next batch operation #{1} via {2} with error: {3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Prop2.Error), ErrorLogCategory, TraceEventType.Error, ModuleName);
                    }
                }
            }
            else
            {
                // An exception from the task also ends in Failed and leaves the server handle as
                // it was.
                _sessionState = TagBrowseSessionState.Failed;

                if (Logger.ShouldLog(ErrorLogCategory, TraceEventType.Error, ModuleName))
                {
                    Logger.Write(ModuleName, String.Format("Server session #{0} completed next batch operation #{1} via {2} with exception: #{3}", _clientHandle, task.Prop1.ClientTaskID, _sessionProxy.Session.Name, task.Exception), ErrorLogCategory, TraceEventType.Error, ModuleName);
                }
            }
        }


        #endregion


        #region Private Constants

        private const string ModuleName = "TagBrowsing";

        /// <summary>
        /// Category for verbose and warning entries; errors are written under ErrorLogCategory.
        /// </summary>
        private const int LogCategory = 30;

        private const int ErrorLogCategory = 0;

        /// <summary>
        /// Read once when the type is initialised and shared by every session, so a later change to
        /// the setting does not affect this field.
        /// </summary>
        private static readonly int _batchSize = ClientSettings.Default.TagBrowsingBatchSize;

        #endregion
        #region Private Fields

        /// <summary>
        /// Starts Closed, so a new session accepts Open and Close, while NextBatch completes with
        /// not-connected.
        /// </summary>
        private TagBrowseSessionState _sessionState = TagBrowseSessionState.Closed;

        private ITaskQueue _taskQueue;

        /// <summary>
        /// Shared channel that supplies message IDs and the connection state Open checks, and sends
        /// requests together with their disconnect callbacks.
        /// </summary>
        private SessionProxy _sessionProxy;

        private string _clusterName;

        /// <summary>
        /// Sent in the open request and compared with every reply; if it equals BadHandle, every
        /// reply handler ignores its message.
        /// </summary>
        private readonly long _clientHandle;

        /// <summary>
        /// Holds BadHandle until OnOpenCompleted stores a handle from the server; it addresses
        /// close and next-batch requests.
        /// </summary>
        private long _serverHandle = TagBrowseHandle.BadHandle;

        #endregion
    }
}
