/*
 * Wraps a TagBrowse session obtained from a ClientBase behind the ITagBrowse interface and adds a
 * session state machine (Closed, InTransition, Opened, OpenFailed) that gates every call. The
 * public Open, Close, First, Next and Prev only build manually completed tasks on the client's
 * task queue. The private overloads with the same names run as their workers: each starts the
 * matching inner TagBrowse task and finishes the outer task from a completion callback. While an
 * inner task is pending the state is InTransition, so overlapping navigation or close calls are
 * refused rather than queued. A failed open, a critical navigation error or a connect/disconnect
 * event from the inner session drives the proxy through Close; for events it then raises the
 * proxy's own event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI.Interfaces;
using Torleren.Platform.Tasks;
using System.Diagnostics;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// At most one inner TagBrowse is held at a time, in _tagBrowse, and every read of it is
    /// guarded by the session state.
    /// </summary>
    public class TagBrowseProxy : ITagBrowse
    {
        #region Private/Protected Data Members

        /// <summary>
        /// Task queue on which callbacks are executed
        /// </summary>
        private ITaskQueue _taskQueue;

        /// <summary>
        /// Null when the IClient given to the constructor is not a ClientBase, because of the as
        /// cast. The public task methods read its TaskQueue, so they need a ClientBase.
        /// </summary>
        private ClientBase _client;

        /// <summary>
        /// The inner session calls are forwarded to. HookupTagBrowse sets it during Open, and
        /// UnhookTagBrowse clears it only when an inner close returns OK. After a failed close it
        /// stays set, so Close can be retried.
        /// </summary>
        private TagBrowse _tagBrowse;

        /// <summary>
        /// Session number passed to CreateTagBrowse and written into every log line; fixed once the
        /// constructor finishes.
        /// </summary>
        private readonly long _handle;

        /// <summary>
        /// Workers set InTransition before starting an inner task, and the completion callback sets
        /// the final state. The inner session's Connected and Disconnected events force OpenFailed.
        /// </summary>
        private TagBrowseSessionState _sessionState = TagBrowseSessionState.Closed;

        #endregion

        #region Public Events

        /// <summary>
        /// (ITagBrowse sender) callback when the proxy has connected to a server
        /// </summary>
        public event TagBrowseEventHandler Connected;

        /// <summary>
        /// (ITagBrowse sender) callback when the proxy is disconnected from a server
        /// </summary>
        public event TagBrowseEventHandler Disconnected;

        #endregion

        #region Constructors

        /// <summary>
        /// A handle of 0 asks the client to allocate one; any other value is used as given. If the
        /// client is not a ClientBase, nothing is allocated and the handle stays 0.
        /// </summary>
        public TagBrowseProxy(ITaskQueue taskQueue, long handle, IClient client)
        {
            _taskQueue = taskQueue;
            _client = client as ClientBase;
            _handle = handle;

            if (_handle == 0)
            {
                ClientBase c = _client;
                if (c != null)
                {
                    _handle = c.NextTagBrowseClientSessionHandle();
                }                
            }
        }

        #endregion

        #region ITagBrowse - Public Properties

        /// <summary>
        /// Returns the proxy's own queue. Close follow-ups and deferred event handling run on it;
        /// the operation tasks themselves run on the client's queue.
        /// </summary>
        public ITaskQueue TaskQueue { get { return _taskQueue; } }

        public long Handle { get { return _handle; } }

        /// <summary>
        /// Only meaningful while Opened. During InTransition, OpenFailed or Closed it returns
        /// TagBrowseSession.InvalidRecordCount without touching _tagBrowse, which may be null then.
        /// </summary>
        public int RecordCount
        {
            get
            {
                if (_sessionState == TagBrowseSessionState.Opened)
                {
                    return _tagBrowse.RecordCount;
                }
                return TagBrowseSession.InvalidRecordCount;
            }
        }

        #endregion

        #region ITagBrowse - Public Method

        /// <summary>
        /// Only builds the task, with the private Open as its worker on the client's task queue;
        /// nothing happens until the caller enqueues or executes it. The input data is in Prop1 and
        /// the result code ends up in Prop2.
        /// </summary>
        public Task<TagBrowseOpenInputData, TagBrowseError> Open(TagBrowseOpenInputData inputArg)
        {
            Task<TagBrowseOpenInputData, TagBrowseError> task = new Task<TagBrowseOpenInputData, TagBrowseError>(inputArg, _client.TaskQueue, Open);

            // Marked for manual completion because the worker calls Complete itself, often later
            // from a completion callback of the inner task.
            task.CompleteManually = true;

            return task;
        }

        /// <summary>
        /// Same pattern as Open, with the result code written to Prop1. Also used internally after
        /// a failed open, a critical navigation error or a server event.
        /// </summary>
        public Task<TagBrowseError> Close()
        {
            Task<TagBrowseError> task = new Task<TagBrowseError>(_client.TaskQueue, Close);

            task.CompleteManually = true;

            return task;
        }

        /// <summary>
        /// First, Next and Prev share one shape: a manually completed task on the client queue
        /// whose worker moves the inner session and reports the error code in Prop1.
        /// </summary>
        public Task<TagBrowseError> First()
        {
            Task<TagBrowseError> task = new Task<TagBrowseError>(_client.TaskQueue, First);

            task.CompleteManually = true;

            return task;
        }

        /// <summary>
        /// Worker is the private Next, which follows the same state rules as First.
        /// </summary>
        public Task<TagBrowseError> Next()
        {
            Task<TagBrowseError> task = new Task<TagBrowseError>(_client.TaskQueue, Next);

            task.CompleteManually = true;

            return task;
        }

        /// <summary>
        /// Worker is the private Prev, which follows the same state rules as First.
        /// </summary>
        public Task<TagBrowseError> Prev()
        {
            Task<TagBrowseError> task = new Task<TagBrowseError>(_client.TaskQueue, Prev);

            task.CompleteManually = true;

            return task;
        }

        /// <summary>
        /// Runs synchronously, unlike the other operations. Outside Opened, including while a
        /// navigation is pending, it returns InvalidOperationState and leaves fieldValue null.
        /// </summary>
        public TagBrowseError GetField(TagBrowseFieldId fieldName, out IPSIValue fieldValue)
        {
            // Assigned first so the out parameter is defined on the early-return path.
            fieldValue = null;

            if (_sessionState == TagBrowseSessionState.Opened)
            {
                return _tagBrowse.GetField(fieldName, out fieldValue);
            }

            return TagBrowseError.InvalidOperationState;
        }

        #endregion

        #region ITagBrowse - Private/Protected Method

        /// <summary>
        /// Worker for the public Open. Only a Closed session may open; every other state,
        /// InTransition included, completes at once with InvalidOperationState.
        /// </summary>
        private void Open(Task<TagBrowseOpenInputData, TagBrowseError> outerTask)
        {
            switch (_sessionState)
            {
                case TagBrowseSessionState.Closed:

                    // Set before anything else, so any call that runs while the open is pending
                    // sees InTransition.
                    _sessionState = TagBrowseSessionState.InTransition;

                    // Clusters is a comma-separated list. For example "A, ,b " splits into "A", "
                    // " and "b "; the blank entry is dropped and the rest become "a" and "b". An
                    // empty Clusters string gives an empty filter list.
                    IList<string> clusterFilter = new List<string>();

                    if (outerTask.Prop1.Clusters.Length != 0)
                    {
                        string[] rawClusterFilters = outerTask.Prop1.Clusters.Split(',');

                        foreach (string cluster in rawClusterFilters)
                        {
                            if (cluster.Trim() != string.Empty)
                            {
                                clusterFilter.Add(cluster.Trim().ToLower()); 
                            }
                        }
                    }

                    // Both early exits below put the session back to Closed and complete without
                    // calling HookupTagBrowse. The new TagBrowse is then neither kept nor
                    // subscribed to.
                    TagBrowse newTagBrowse = _client.CreateTagBrowse(_handle, clusterFilter);

                    // No server session exists for the filter at all.
                    if (newTagBrowse.ServerSessions == 0)
                    {
                        _sessionState = TagBrowseSessionState.Closed;
                        outerTask.Prop2 = TagBrowseError.ServersNotAvailable;

                        // The message is only formatted when the TagBrowsing category would log at
                        // this level and severity.
                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", String.Format("Session #{0} completed open operation due to specified clusters not available", _handle), 0, TraceEventType.Error, "TagBrowsing");
                        }
                        outerTask.Complete();

                        return;
                    }

                    // Sessions exist but none is connected, which is reported as ConnectionLost
                    // rather than ServersNotAvailable.
                    if (newTagBrowse.ServerSessionsConnected == 0)
                    {
                        _sessionState = TagBrowseSessionState.Closed;
                        outerTask.Prop2 = TagBrowseError.ConnectionLost;

                        if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", String.Format("Session #{0} completed open operation due to no servers available", _handle), 0, TraceEventType.Error, "TagBrowsing");
                        }
                        outerTask.Complete();

                        return;
                    }

                    // If _tagBrowse is still set, HookupTagBrowse keeps that instance, and the
                    // Open below runs on it rather than on newTagBrowse.
                    HookupTagBrowse(newTagBrowse);

                    // The inner task gets the same input data, and its result code comes back in
                    // its Prop2.
                    Task<TagBrowseOpenInputData, TagBrowseError> innerTask = _tagBrowse.Open(outerTask.Prop1);

                    // Declared as null first so the anonymous method can refer to itself and
                    // unregister once it has run.
                    TaskCallbackMethod<ITask> callback = null;

                    callback = delegate(ITask completedTask)
                    {
                        Task<TagBrowseOpenInputData, TagBrowseError> completedInnerTask = (Task<TagBrowseOpenInputData, TagBrowseError>)completedTask;

                        // An exception in the inner task is reported as TagBrowseProxyError;
                        // otherwise the inner code is passed through unchanged.
                        if (completedInnerTask.Exception == null)
                        {
                            outerTask.Prop2 = completedInnerTask.Prop2;

                            if (completedInnerTask.Prop2 == TagBrowseError.OK)
                            {
                                _sessionState = TagBrowseSessionState.Opened;
                            }
                            else
                            {
                                _sessionState = TagBrowseSessionState.OpenFailed;
                            }
                        }
                        else
                        {
                            outerTask.Prop2 = TagBrowseError.TagBrowseProxyError;
                        }
                        completedTask.Completed.Unregister(callback);

                        // Only an OK result without an exception leaves the session Opened.
                        // Anything else falls through to the close path.
                        if (completedInnerTask.Exception == null && completedInnerTask.Prop2 == TagBrowseError.OK)
                        {
                            _sessionState = TagBrowseSessionState.Opened;

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing", String.Format("Session #{0} completed open operation successfully", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                            }
                            outerTask.Complete();

                            return;
                        }

                        // error from the tag browse open session, proceed to close the session
                        _sessionState = TagBrowseSessionState.OpenFailed;

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", String.Format("Session #{0} is performing close operation due to open operation error", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                        // The state is now OpenFailed, one of the two states in which Close closes
                        // the inner session. The outer task keeps the error code set above, and
                        // the close result is not copied into it.
                        Task<TagBrowseError> closeInnerTask = Close();

                        TaskCallbackMethod<ITask> closeTaskCallback = null;

                        // Completes the outer open only after the close finishes, whatever the
                        // close returned. The state is then Closed on a successful close, or still
                        // OpenFailed otherwise.
                        closeTaskCallback = delegate(ITask closeCompletedTask)
                        {
                            closeCompletedTask.Completed.Unregister(closeTaskCallback);
                            outerTask.Complete();
                            return;
                        };

                        // This follow-up runs on the proxy's own queue, while inner completions
                        // are delivered on the client queue.
                        closeInnerTask.Completed.Register(_taskQueue, closeTaskCallback);
                        closeInnerTask.Execute();

                        return;
                    };

                    // The callback is registered before Enqueue, so it is in place by the time the
                    // inner task can complete.
                    innerTask.Completed.Register(_client.TaskQueue, callback);

                    innerTask.Enqueue();

                    return;
            }

            // Reached for Opened, OpenFailed and InTransition; the state is left as it was and
            // only logged.
            outerTask.Prop2 = TagBrowseError.InvalidOperationState;

            if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", String.Format("Session #{0} completed open operation with error {1} due to the session is {2}", _handle, outerTask.Prop2, _sessionState), 0, TraceEventType.Error, "TagBrowsing");
            }
            outerTask.Complete();
        }

        /// <summary>
        /// Closes the inner session from Opened or OpenFailed. A Close while another operation is
        /// pending returns SessionStateErrorPending. A Close on an already Closed session succeeds
        /// at once with OK and no inner call.
        /// </summary>
        private void Close(Task<TagBrowseError> outerTask)
        {
            switch (_sessionState)
            {
                case TagBrowseSessionState.Opened:
                case TagBrowseSessionState.OpenFailed:

                    // InTransition blocks any further operation until the inner close reports
                    // back.
                    _sessionState = TagBrowseSessionState.InTransition;

                    Task<TagBrowseError> innerTask = _tagBrowse.Close();

                    TaskCallbackMethod<ITask> callback = null;

                    callback = delegate(ITask completedTask)
                    {
                        Task<TagBrowseError> completedInnerTask = (Task<TagBrowseError>)completedTask;

                        if (completedInnerTask.Exception == null)
                        {
                            // Only an OK close sets Closed and drops the inner session. A non-OK
                            // code or an exception leaves OpenFailed with _tagBrowse still held,
                            // so a later Close can try again while Open stays refused.
                            if (completedInnerTask.Prop1 == TagBrowseError.OK)
                            {
                                _sessionState = TagBrowseSessionState.Closed;
                                // Removes the event handlers and releases the inner session, so
                                // the next Open starts with _tagBrowse null.
                                UnhookTagBrowse();

                                if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                                {
                                    Logger.Write("TagBrowsing", String.Format("Session #{0} completed close operation successfully", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                                }
                            }
                            else
                            {
                                _sessionState = TagBrowseSessionState.OpenFailed;
                            }
                            // The outer result mirrors the inner close code, OK or not.
                            outerTask.Prop1 = completedInnerTask.Prop1;
                        }
                        else
                        {
                            _sessionState = TagBrowseSessionState.OpenFailed;
                            outerTask.Prop1 = TagBrowseError.TagBrowseProxyError;
                        }
                        completedTask.Completed.Unregister(callback);
                        outerTask.Complete();
                        return;
                    };

                    innerTask.Completed.Register(_client.TaskQueue, callback);

                    innerTask.Enqueue();

                    return;

                case TagBrowseSessionState.InTransition:
                    // A close requested while any operation is pending, another close included, is
                    // refused rather than queued, and the state is left unchanged.
                    outerTask.Prop1 = TagBrowseError.SessionStateErrorPending;

                    if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", String.Format("Session #{0} complete close operation with error {1} due to the session is {2}", _handle, outerTask.Prop1, _sessionState), 0, TraceEventType.Error, "TagBrowsing");
                    }
                    outerTask.Complete();
                    return;

                // Covers Closed and any state not listed above.
                default:
                    outerTask.Prop1 = TagBrowseError.OK;

                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", String.Format("Session #{0} completed close operation due to the session is {1}", _handle, _sessionState), 30, TraceEventType.Verbose, "TagBrowsing");
                    }
                    outerTask.Complete();
                    return;
            }
        }

        /// <summary>
        /// Only an Opened session moves. Codes that TagBrowseSession.TagBrowsingErrorNonCritical
        /// accepts return the session to Opened with that code. A critical code or an exception
        /// marks the session OpenFailed and closes it before completing; every other state
        /// completes with InvalidOperationState.
        /// </summary>
        private void First(Task<TagBrowseError> outerTask)
        {
            switch (_sessionState)
            {
                case TagBrowseSessionState.Opened:

                    // Held until the callback sets Opened or OpenFailed. This is what makes a
                    // second navigation call return SessionStateErrorPending.
                    _sessionState = TagBrowseSessionState.InTransition;

                    Task<TagBrowseError> innerTask = _tagBrowse.First();

                    TaskCallbackMethod<ITask> callback = null;

                    callback = delegate(ITask completedTask)
                    {
                        Task<TagBrowseError> completedInnerTask = (Task<TagBrowseError>)completedTask;

                        if (completedInnerTask.Exception == null)
                        {
                            outerTask.Prop1 = completedInnerTask.Prop1;
                        }
                        else
                        {
                            outerTask.Prop1 = TagBrowseError.TagBrowseProxyError;
                        }
                        completedTask.Completed.Unregister(callback);

                        // A non-critical code is still returned to the caller in Prop1, but the
                        // session stays usable.
                        if (completedInnerTask.Exception == null && TagBrowseSession.TagBrowsingErrorNonCritical(completedInnerTask.Prop1))
                        {
                            _sessionState = TagBrowseSessionState.Opened;

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing", String.Format("Session #{0} completed first operation successfully", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                            }
                            outerTask.Complete();

                            return;
                        }

                        // critical error from the tag browse session, proceed to close the session
                        _sessionState = TagBrowseSessionState.OpenFailed;

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", String.Format("Session #{0} is performing close operation due to first operation error", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                        // The outer task keeps the critical code or TagBrowseProxyError. The close
                        // outcome only decides whether the state ends Closed or stays OpenFailed.
                        Task<TagBrowseError> closeInnerTask = Close();

                        TaskCallbackMethod<ITask> closeTaskCallback = null;

                        closeTaskCallback = delegate(ITask closeCompletedTask)
                        {
                            closeCompletedTask.Completed.Unregister(closeTaskCallback);
                            outerTask.Complete();
                            return;
                        };

                        closeInnerTask.Completed.Register(_taskQueue, closeTaskCallback);
                        closeInnerTask.Execute();

                        return;
                    };

                    innerTask.Completed.Register(_client.TaskQueue, callback);

                    innerTask.Enqueue();

                    return;

                case TagBrowseSessionState.InTransition:

                    // pending next operation cannot be queued together with pending first operation
                    // as TagBrowse cannot handle back-to-back navigation operations
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", String.Format("Session #{0} could not complete first operation due to the session is pending", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                    }
                    outerTask.Prop1 = TagBrowseError.SessionStateErrorPending;
                    outerTask.Complete();
                    return;
            }

            // Reached from Closed and OpenFailed. A failed session has to be closed and opened
            // again before it can browse, since Open accepts only Closed.
            outerTask.Prop1 = TagBrowseError.InvalidOperationState;

            if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", String.Format("Session #{0} completed first operation with error {1}  due to the session is {2}", _handle, outerTask.Prop1, _sessionState), 0, TraceEventType.Error, "TagBrowsing");
            }
            outerTask.Complete();
        }

        /// <summary>
        /// Same state rules and error handling as First, forwarding to the inner Next.
        /// </summary>
        private void Next(Task<TagBrowseError> outerTask)
        {
            switch (_sessionState)
            {
                case TagBrowseSessionState.Opened:

                    _sessionState = TagBrowseSessionState.InTransition;

                    Task<TagBrowseError> innerTask = _tagBrowse.Next();

                    TaskCallbackMethod<ITask> callback = null;

                    callback = delegate(ITask completedTask)
                    {
                        Task<TagBrowseError> completedInnerTask = (Task<TagBrowseError>)completedTask;

                        if (completedInnerTask.Exception == null)
                        {
                            outerTask.Prop1 = completedInnerTask.Prop1;
                        }
                        else
                        {
                            outerTask.Prop1 = TagBrowseError.TagBrowseProxyError;
                        }
                        completedTask.Completed.Unregister(callback);

                        if (completedInnerTask.Exception == null && TagBrowseSession.TagBrowsingErrorNonCritical(completedInnerTask.Prop1))
                        {
                            _sessionState = TagBrowseSessionState.Opened;

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing", String.Format("Session #{0} completed next operation successfully", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                            }
                            outerTask.Complete();

                            return;
                        }

                        // critical error from the tag browse session, proceed to close the session
                        _sessionState = TagBrowseSessionState.OpenFailed;

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", String.Format("Session #{0} is performing close operation due to next operation error", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                        Task<TagBrowseError> closeInnerTask = Close();

                        TaskCallbackMethod<ITask> closeTaskCallback = null;

                        closeTaskCallback = delegate(ITask closeCompletedTask)
                        {
                            closeCompletedTask.Completed.Unregister(closeTaskCallback);
                            outerTask.Complete();
                            return;
                        };

                        closeInnerTask.Completed.Register(_taskQueue, closeTaskCallback);
                        closeInnerTask.Execute();

                        return;
                    };

                    innerTask.Completed.Register(_client.TaskQueue, callback);

                    innerTask.Enqueue();

                    return;
                case TagBrowseSessionState.InTransition:

                    // pending next operation cannot be queued together with pending first operation
                    // as TagBrowse cannot handle back-to-back navigation operations
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", String.Format("Session #{0} could not complete next operation due to the session is pending", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                    }
                    outerTask.Prop1 = TagBrowseError.SessionStateErrorPending;
                    outerTask.Complete();
                    return;
            }

            // Closed or OpenFailed sessions cannot move, as in First.
            outerTask.Prop1 = TagBrowseError.InvalidOperationState;

            if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", String.Format("Session #{0} completed next operation with error {1}  due to the session is {2}", _handle, outerTask.Prop1, _sessionState), 0, TraceEventType.Error, "TagBrowsing");
            }
            outerTask.Complete();
        }

        /// <summary>
        /// Mirrors Next in the other direction, with the same state rules and
        /// close-on-critical-error path.
        /// </summary>
        private void Prev(Task<TagBrowseError> outerTask)
        {
            switch (_sessionState)
            {
                case TagBrowseSessionState.Opened:

                    _sessionState = TagBrowseSessionState.InTransition;

                    Task<TagBrowseError> innerTask = _tagBrowse.Prev();

                    TaskCallbackMethod<ITask> callback = null;

                    callback = delegate(ITask completedTask)
                    {
                        Task<TagBrowseError> completedInnerTask = (Task<TagBrowseError>)completedTask;

                        if (completedInnerTask.Exception == null)
                        {
                            outerTask.Prop1 = completedInnerTask.Prop1;
                        }
                        else
                        {
                            outerTask.Prop1 = TagBrowseError.TagBrowseProxyError;
                        }
                        completedTask.Completed.Unregister(callback);

                        if (completedInnerTask.Exception == null && TagBrowseSession.TagBrowsingErrorNonCritical(completedInnerTask.Prop1))
                        {
                            _sessionState = TagBrowseSessionState.Opened;

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                            {
                                Logger.Write("TagBrowsing", String.Format("Session #{0} completed prev operation successfully", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                            }
                            outerTask.Complete();

                            return;
                        }

                        // critical error from the tag browse session, proceed to close the session
                        _sessionState = TagBrowseSessionState.OpenFailed;

                        if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                        {
                            Logger.Write("TagBrowsing", String.Format("Session #{0} is performing close operation due to prev operation error", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                        }
                        // As in First and Next, the close finishes before the outer task
                        // completes, and its own result is not reported.
                        Task<TagBrowseError> closeInnerTask = Close();

                        TaskCallbackMethod<ITask> closeTaskCallback = null;

                        closeTaskCallback = delegate(ITask closeCompletedTask)
                        {
                            closeCompletedTask.Completed.Unregister(closeTaskCallback);
                            outerTask.Complete();
                            return;
                        };

                        closeInnerTask.Completed.Register(_taskQueue, closeTaskCallback);
                        closeInnerTask.Execute();

                        return;
                    };

                    innerTask.Completed.Register(_client.TaskQueue, callback);

                    innerTask.Enqueue();

                    return;
                case TagBrowseSessionState.InTransition:

                    // pending next operation cannot be queued together with pending first operation
                    // as TagBrowse cannot handle back-to-back navigation operations
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write("TagBrowsing", String.Format("Session #{0} could not complete prev operation due to the session is pending", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
                    }
                    outerTask.Prop1 = TagBrowseError.SessionStateErrorPending;
                    outerTask.Complete();
                    return;
            }

            outerTask.Prop1 = TagBrowseError.InvalidOperationState;

            if (Logger.ShouldLog(0, TraceEventType.Error, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", String.Format("Session #{0} completed prev operation with error {1}  due to the session is {2}", _handle, outerTask.Prop1, _sessionState), 0, TraceEventType.Error, "TagBrowsing");
            }
            outerTask.Complete();
        }

        #endregion

        #region Private/Protected Method

        /// <summary>
        /// Stores the inner session and subscribes to its Connected and Disconnected events. If a
        /// session is already held, the argument is ignored and no second set of handlers is added,
        /// so each held session is subscribed once.
        /// </summary>
        private void HookupTagBrowse(TagBrowse tagBrowse)
        {
            if (_tagBrowse == null)
            {
                _tagBrowse = tagBrowse;
                _tagBrowse.Connected += HandleConnectedEvent;
                _tagBrowse.Disconnected += HandleDisconnectedEvent;
            }
        }

        /// <summary>
        /// Reverses HookupTagBrowse. A second call does nothing because _tagBrowse is null by then.
        /// </summary>
        private void UnhookTagBrowse()
        {
            if (_tagBrowse != null)
            {
                _tagBrowse.Connected -= HandleConnectedEvent;
                _tagBrowse.Disconnected -= HandleDisconnectedEvent;
                _tagBrowse = null;
            }
        }

        #endregion

        #region Event Handler/Helper

        /// <summary>
        /// Runs from the inner session's event. The state becomes OpenFailed at once, so navigation
        /// and GetField are refused and Close will act. The close itself is then deferred onto
        /// _taskQueue rather than run inside the event.
        /// </summary>
        private void HandleConnectedEvent(ITagBrowse sender)
        {
            _sessionState = TagBrowseSessionState.OpenFailed;

            // The delegate ignores its task argument and calls the parameterless overload.
            Task deferredTask = new Task(_taskQueue, delegate(Task completedTask) { HandleConnectedEvent(); });
            deferredTask.Enqueue();
        }

        /// <summary>
        /// Closes the inner session and raises the proxy's Connected event only once that close
        /// task has completed, whatever its result.
        /// </summary>
        private void HandleConnectedEvent()
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", String.Format("Session #{0} is performing close operation due to a server connected", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
            }
            Task<TagBrowseError> closeInnerTask = Close();

            TaskCallbackMethod<ITask> closeTaskCallback = null;

            closeTaskCallback = delegate(ITask closeCompletedTask)
            {
                closeCompletedTask.Completed.Unregister(closeTaskCallback);

                // Copied to a local before the null check, so an unsubscribe between the check and
                // the call cannot leave a null delegate.
                TagBrowseEventHandler handler = Connected;
                if (handler != null)
                {
                    handler(this);
                }
                return;
            };

            closeInnerTask.Completed.Register(_taskQueue, closeTaskCallback);
            // Queued here, whereas the error paths in the worker methods start their close with
            // Execute.
            closeInnerTask.Enqueue();
        }

        /// <summary>
        /// Same as the connected case: marks OpenFailed immediately, then defers the close and the
        /// Disconnected notification to _taskQueue.
        /// </summary>
        private void HandleDisconnectedEvent(ITagBrowse sender)
        {
            _sessionState = TagBrowseSessionState.OpenFailed;

            Task deferredTask = new Task(_taskQueue, delegate(Task completedTask) { HandleDisconnectedEvent(); });
            deferredTask.Enqueue();
        }

        /// <summary>
        /// Mirrors the parameterless HandleConnectedEvent, ending with the proxy's Disconnected
        /// event instead of Connected.
        /// </summary>
        private void HandleDisconnectedEvent()
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write("TagBrowsing", String.Format("Session #{0} is performing close operation due to a server disconnected", _handle), 30, TraceEventType.Verbose, "TagBrowsing");
            }
            Task<TagBrowseError> closeInnerTask = Close();

            TaskCallbackMethod<ITask> closeTaskCallback = null;

            closeTaskCallback = delegate(ITask closeCompletedTask)
            {
                closeCompletedTask.Completed.Unregister(closeTaskCallback);

                // Same local copy before raising as for Connected.
                TagBrowseEventHandler handler = Disconnected;
                if (handler != null)
                {
                    handler(this);
                }
                return;
            };

            closeInnerTask.Completed.Register(_taskQueue, closeTaskCallback);
            closeInnerTask.Enqueue();
        }

        #endregion
    }
}
