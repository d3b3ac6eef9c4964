using System;
using System.Collections.Generic;
using Torleren.Platform.PSI.Contracts;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI.Client.CsaBridge;
using System.Diagnostics;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Class that represents the base implementation of a PSI client.
    /// </summary>
    public class ClientBase : IClient
    {
        /// <summary>
        /// Used to resolve tag elements with a remote device.
        /// </summary>
        private RemoteTagResolver _remoteResolver;

        /// <summary>
        /// The client task queue, used for synchronization.
        /// </summary>
        private readonly ITaskQueue _taskQueue;

        /// <summary>
        /// Initializes a new instance of the ClientBase class.
        /// </summary>
        /// <param name="taskQueue">The client task queue, used for synchronication.</param>
        public ClientBase(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager)
        {
            _taskQueue = taskQueue;
            // The resolver is given this client and the delayed-enqueue manager, and it holds all
            // cluster, session and tag state.
            _remoteResolver = new RemoteTagResolver(this, delayedEnqueueManager);
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public long EvictTimeout
        {
            get { return _remoteResolver.EvictTimeout; }
            set { _remoteResolver.EvictTimeout = value; }
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public uint ResolvePeriod
        {
            get { return _remoteResolver.ResolvePeriod; }
            set { _remoteResolver.ResolvePeriod = value; }
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public void Shutdown(ClientShutdownMode mode)
        {
            Logger.Write("ClientBase - Stopping ...", 0, TraceEventType.Information, PSIClientLoggingCategories.PSIClient);

            // Shutdown runs on the client queue, so it is ordered after any cluster or session
            // work already queued.
            Task shutdownTask = new Task(_taskQueue, (t) =>
                {
                    _remoteResolver.Shutdown(t);
                });
            // With CompleteManually set, the task is not done when the lambda returns. The
            // resolver receives t, and the caller stays blocked in EnqueueAndWait until t is
            // completed.

            shutdownTask.CompleteManually = true;
            shutdownTask.EnqueueAndWait();
            Logger.Write("ClientBase - Stopped", 0, TraceEventType.Information, PSIClientLoggingCategories.PSIClient);
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public void ClusterEnable(string clusterName)
        {
            // The cluster and session methods only queue work and return at once. They run in call
            // order on the client queue, and no result or exception comes back to the caller.
            Task task = new Task(_taskQueue, (t) =>
                {
                    _remoteResolver.ClusterEnable(clusterName);
                });
            task.Enqueue();
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public void ClusterDisable(string clusterName)
        {
            Task task = new Task(_taskQueue, (t) =>
                {
                    _remoteResolver.ClusterDisable(clusterName);
                });
            task.Enqueue();
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public void AddCluster(string clusterName)
        {
            Task task = new Task(_taskQueue, (t) =>
                {
                    _remoteResolver.AddCluster(clusterName);
                });
            task.Enqueue();
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public void AddSession(string clusterName, ISession session)
        {
            Task task = new Task(_taskQueue, (t) =>
                {
                    _remoteResolver.AddSession(clusterName, session);
                });
            task.Enqueue();
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public void AddClusterProxy(ClusterProxy clusterProxy)
        {
            Task task = new Task(_taskQueue, (t) =>
                {
                    _remoteResolver.AddClusterProxy(clusterProxy);
                });
            task.Enqueue();
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        public void RemoveClusterProxy(ClusterProxy clusterProxy)
        {
            Task task = new Task(_taskQueue, (t) =>
                {
                    _remoteResolver.RemoveClusterProxy(clusterProxy);
                });
            task.Enqueue();
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        internal ITaskQueue TaskQueue
        {
            get { return _taskQueue; }
        }

        /// <summary>
        /// Raised on the client queue when a datasource (IO server) of a cluster reports its status.
        /// </summary>
        internal event ClientIOStateChangedHandler IOStateChanged;

        internal void OnIOStateChanged(string ioServerName, IOServerStateChange stateChange)
        {
            ClientIOStateChangedHandler handler = IOStateChanged;
            if (handler != null)
            {
                handler(ioServerName, stateChange);
            }
        }

        /// <summary>
        /// The clusters added to this client.
        /// </summary>
        internal IEnumerable<ICluster> Clusters
        {
            get { return _remoteResolver.Clusters; }
        }

        private long _tagBrowseClientSessionHandle;

        /// <summary>
        /// Gives each tag browse proxy of this client its own session handle.
        /// </summary>
        internal long NextTagBrowseClientSessionHandle()
        {
            return System.Threading.Interlocked.Increment(ref _tagBrowseClientSessionHandle);
        }

        /// <summary>
        /// Creates a tag browse over one server session per session of each cluster whose
        /// lower-cased name is in the filter (every cluster when the filter is empty).
        /// </summary>
        internal TagBrowse CreateTagBrowse(long handle, IList<string> clusterFilter)
        {
            TagBrowse tagBrowse = new TagBrowse(_taskQueue, handle);
            foreach (ICluster cluster in _remoteResolver.Clusters)
            {
                if (clusterFilter.Count == 0 || clusterFilter.Contains(cluster.Name.ToLower()))
                {
                    foreach (SessionProxy sessionProxy in cluster.Sessions)
                    {
                        TagBrowseDispatcher.Instance.HookupSession(sessionProxy);
                        tagBrowse.AddServerSession(new TagBrowseServerSession(_taskQueue, handle, cluster.Name, sessionProxy));
                    }
                }
            }
            return tagBrowse;
        }

        /// <summary>
        /// Resolves a tag read operation that was requested by a subscription.
        /// </summary>
        /// <param name="reference">The PSI tag reference.</param>
        /// <returns>The tag resolved, otherwise null.</returns>
        internal ITag ResolveTag(TagReference reference)
        {
            // Unlike the public methods, this call is not placed on the task queue; it runs on the
            // calling thread.
            return _remoteResolver.ResolveTag(reference);
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        internal void TagRead(Task<TagValue> userTask, RemoteTag tag, string elementName, IList<PSIAttribute> attributes)
        {
            // synchronize the client thread
            Task<TagValue> task = new Task<TagValue>(_taskQueue, (t) =>
            {
                tag.TagRead(elementName, attributes, t);
            });
            // The callback is declared as null first so the lambda can refer to itself and
            // unsubscribe after it has run once.
            TaskCallbackMethod<ITask> callback = null;
            callback = (ITask completedTask) =>
            {
                Task<TagValue> virtualTask = (Task<TagValue>)completedTask;
                // pass out the value read from the remote device
                if (virtualTask.Exception == null)
                {
                    // On success the value read is copied into the caller's task. On failure the
                    // caller gets a null value with BadGeneral quality, and the exception is only
                    // logged.
                    userTask.Prop1 = virtualTask.Prop1;
                }
                else
                {
                    userTask.Prop1 = new TagValue(null, Quality.BadGeneral, 0);
                    Logger.Write(string.Format("Cannot perform TagRead operation on tag {0} due to exception: {1} ", tag.Reference, virtualTask.Exception), 0, TraceEventType.Error, PSIClientLoggingCategories.PSIClient);
                }
                // the user's task will now be signalled that this has completed
                completedTask.Completed.Unregister(callback);
                // The result is set before Complete so that whoever waits on the user task sees
                // it.
                userTask.Complete();

                // Each outcome, success or failure, ends by unresolving the tag after the user
                // task is complete.
                tag.Unresolve();
            };
            task.Completed.Register(_taskQueue, callback);
            // Completion is left to the reply handler below, which calls Complete after filling in
            // the result.
            task.CompleteManually = true;
            task.Execute();
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        internal void TagWrite(Task<TagWriteStatus, IList<PSIAttribute>> userTask, RemoteTag tag, string elementName, IPSIValue value, int[] indices, IList<PSIAttribute> attributes)
        {
            // synchronize the client thread
            Task<TagWriteStatus, IList<PSIAttribute>> task = new Task<TagWriteStatus, IList<PSIAttribute>>(_taskQueue, (t) =>
            {
                tag.TagWrite(elementName, value, indices, attributes, t);
            });
            TaskCallbackMethod<ITask> callback = null;
            callback = (ITask completedTask) =>
            {
                Task<TagWriteStatus, IList<PSIAttribute>> virtualTask = (Task<TagWriteStatus, IList<PSIAttribute>>)completedTask;
                // pass out the write status returned by the remote device
                if (virtualTask.Exception == null)
                {
                    userTask.Prop1 = virtualTask.Prop1;
                }
                else
                {
                    // A failed write reports OperationStatus.Failure to the caller instead of
                    // passing on the exception.
                    userTask.Prop1 = new TagWriteStatus(OperationStatus.Failure, null, false);
                    Logger.Write(string.Format("Cannot perform TagWrite operation on tag {0} due to exception: {1} ", tag.Reference, virtualTask.Exception), 0, TraceEventType.Error, PSIClientLoggingCategories.PSIClient);
                }
                // the user's task will now be signalled that this has completed
                completedTask.Completed.Unregister(callback);
                userTask.Complete();

                tag.Unresolve();
            };
            task.Completed.Register(_taskQueue, callback);
            task.CompleteManually = true;
            task.Execute();
        }

        /// <summary>
        /// See <see cref="IClient" />.
        /// </summary>
        internal void TagReadProperty(Task<IList<TagProperty>, Quality> userTask, RemoteTag tag, IList<PropertyId> propertyIds)
        {
            // synchronize the client thread
            Task<IList<TagProperty>, Quality> task = new Task<IList<TagProperty>, Quality>(_taskQueue, (t) =>
            {
                tag.TagReadProperty(propertyIds, t);
            });
            TaskCallbackMethod<ITask> callback = null;
            callback = (ITask completedTask) =>
            {
                Task<IList<TagProperty>, Quality> virtualTask = (Task<IList<TagProperty>, Quality>)completedTask;
                // pass out the properties read from the remote device
                if (virtualTask.Exception == null)
                {
                    userTask.Prop1 = virtualTask.Prop1;
                    userTask.Prop2 = virtualTask.Prop2;
                }
                else
                {
                    // On failure only the quality is set to BadGeneral, and the property list is
                    // left as it was. Unlike read and write, nothing is logged.
                    userTask.Prop2 = Quality.BadGeneral;
                }
                // the user's task will now be signalled that this has completed
                completedTask.Completed.Unregister(callback);
                userTask.Complete();

                tag.Unresolve();
            };
            task.Completed.Register(_taskQueue, callback);
            task.CompleteManually = true;
            task.Execute();
        }

        /// <summary>
        /// The specialized tag read reply message handler.
        /// </summary>
        /// <param name="sender">The local session proxy.</param>
        /// <param name="message">The received message.</param>
        /// <param name="originatingTask">The local task that is to be completed (if not null).</param>
        [MessageHandler(typeof(TagReadReplyMessage))]
        private void HandleTagReadReplyReceivedEvent(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            // Casting and formatting happen only when verbose trace is enabled, so the normal path
            // skips that cost.
            if (Logger.ShouldLog((int)LogSeverity.Trace, TraceEventType.Verbose, PSIClientLoggingCategories.PSIClient))
            {
                TagReadReplyMessage readMessage = (TagReadReplyMessage)message;
                Logger.Write("", "clientbase received TAG-READ reply message (taskID, value, server)", (int)LogSeverity.Trace,
                    TraceEventType.Verbose, PSIClientLoggingCategories.PSIClient, readMessage.TaskId, readMessage.TagValue, sender.Session.Name);
            }
            ((Task<TagValue>)originatingTask).Prop1 = ((TagReadReplyMessage)(message)).TagValue;
            // The value is stored before Complete so the completion callback in TagRead can copy
            // it into the user task.
            ((BaseManualCompletionTask)originatingTask).Complete();
        }

        /// <summary>
        /// The specialized tag write reply message handler.
        /// </summary>
        /// <param name="sender">The local session proxy.</param>
        /// <param name="message">The received message.</param>
        /// <param name="originatingTask">The local task that is to be completed (if not null).</param>
        [MessageHandler(typeof(TagWriteReplyMessage))]
        private void HandleTagWriteReplyReceivedEvent(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            if (Logger.ShouldLog((int)LogSeverity.Trace, TraceEventType.Verbose, PSIClientLoggingCategories.PSIClient))
            {
                TagWriteReplyMessage writeMessage = (TagWriteReplyMessage)message;
                Logger.Write("", "clientbase received TAG-WRITE reply message (taskID, status, server)", (int)LogSeverity.Trace,
                    TraceEventType.Verbose, PSIClientLoggingCategories.PSIClient, writeMessage.TaskId, writeMessage.TagWriteStatus, sender.Session.Name);
            }
            ((Task<TagWriteStatus, IList<PSIAttribute>>)originatingTask).Prop1 = ((TagWriteReplyMessage)(message)).TagWriteStatus;
            // The cast assumes the originating task is the one created in TagWrite.
            ((BaseManualCompletionTask)originatingTask).Complete();
        }

        /// <summary>
        /// The specialized tag read properties message handler.
        /// </summary>
        /// <param name="sender">The local session proxy.</param>
        /// <param name="message">The received message.</param>
        /// <param name="originatingTask">The local task that is to be completed (if not null).</param>
        [MessageHandler(typeof(ReadPropertiesReplyMessage))]
        private void HandleTagPropertiesReplyReceivedEvent(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            if (Logger.ShouldLog((int)LogSeverity.Trace, TraceEventType.Verbose, PSIClientLoggingCategories.PSIClient))
            {
                ReadPropertiesReplyMessage readPropsMessage = (ReadPropertiesReplyMessage)message;
                Logger.Write("", "clientbase received READ-PROPERTIES reply message (taskID, properties, server)", (int)LogSeverity.Trace,
                    TraceEventType.Verbose, PSIClientLoggingCategories.PSIClient, readPropsMessage.TaskId, readPropsMessage.TagProperties, sender.Session.Name);
            }
            ((Task<IList<TagProperty>, Quality>)originatingTask).Prop1 = ((ReadPropertiesReplyMessage)(message)).TagProperties;
            // Only the property list comes from the message; the task's quality is not set here.
            ((BaseManualCompletionTask)originatingTask).Complete();
        }
    }
}
