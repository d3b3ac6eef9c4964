using System;
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.Instrumentation;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// This class stands in for a remote tag. Work on the underlying RemoteTag runs on the client's
    /// task queue. Completions and status changes are delivered on the proxy's own _taskQueue.
    /// </summary>
    public class RemoteTagProxy : BaseTag
    {
        public delegate void StatusChangedEventHandler(RemoteTagProxy tag);

        private RemoteTag _tag;
        private readonly ITaskQueue _taskQueue;
        private IList<RemoteSubscriptionProxy> _subscriptionProxies;
        private IDictionary<PropertyId, TagProperty> _properties;

        private ClientBase _client;
        private RemoteTagStatus _status;

        public RemoteTagProxy(ITaskQueue taskQueue, TagReference reference, IClient client)
            : base(reference)
        {
            _taskQueue = taskQueue;
            _client = client as ClientBase;
            _subscriptionProxies = new List<RemoteSubscriptionProxy>();
            _properties = new Dictionary<PropertyId, TagProperty>();
        }

        public IDictionary<PropertyId, TagProperty> Properties
        {
            get { return _properties; }
        }

        public RemoteTagStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Returns null when a local write fails, with tagWriteStatus holding the failure.
        /// Otherwise the task is returned without being enqueued.
        /// </summary>
        public Task<TagWriteStatus, IList<PSIAttribute>> TagWrite(string elementName, IPSIValue value, int[] indices, IList<PSIAttribute> attributes, out TagWriteStatus tagWriteStatus)
        {
            // Get the attributes from the list
            ScalingMode scalingMode = PSIAttribute.GetScalingMode(attributes);
            bool roundedValue = PSIAttribute.GetRegionalFormat(attributes);
            // The timestamp is a FILETIME value: 100 ns ticks since 1601 UTC.
            Timestamp origClientTimestamp = DateTime.UtcNow.ToFileTime();
            String targetSubItemName = PSIAttribute.GetItemName(attributes);

            // First try a local write, unless the target is Q
            tagWriteStatus = new TagWriteStatus(OperationStatus.Successful, null, false);

            // Writes aimed at the "q" item (in any case) skip the local checks and go straight to
            // the server.
            if (String.Compare(targetSubItemName, "q", true) != 0)
            {
                // Every proxy whose element matches is written locally. The first failure stops
                // before any remote write is dispatched.
                foreach (RemoteSubscriptionProxy subRef in _subscriptionProxies)
                {
                    if (String.Compare(subRef.TagElemRef.TagElementName, elementName, true) == 0)
                    {
                        tagWriteStatus = subRef.LocalWrite(value, indices, scalingMode, origClientTimestamp, roundedValue);
                        if (tagWriteStatus.GeneralStatus != OperationStatus.Successful)
                        {
                            // Local write fails for individual extended item reasons; e.g 
                            // target not writeable; index out of bounds; target not scalable
                            return null;
                        }
                    }
                }
            }
            
            // Local write passed or unnecessary; now dispatch write to remote server
            Task<TagWriteStatus, IList<PSIAttribute>> taskTagWrite = new Task<TagWriteStatus, IList<PSIAttribute>>(default(TagWriteStatus), attributes, _client.TaskQueue,
                (Task<TagWriteStatus, IList<PSIAttribute>> myTask) =>
                {
                    RemoteTag tag = ResolveClientTag();
                    _client.TagWrite(myTask, tag, elementName, value, indices, attributes);
                });
            // CompleteManually keeps the task open after the action returns. _client.TagWrite
            // receives the task to complete it.
            taskTagWrite.CompleteManually = true;
            // Completed handlers run on this proxy's queue, not on the client's.
            taskTagWrite.Completed.Register(_taskQueue, HandleWriteCompletedEvent);

            return taskTagWrite;
        }

        public Task<IList<TagProperty>, Quality> TagReadProperty(IList<PropertyId> propertyIds)
        {
            // This uses the same pattern as TagWrite. On completion, the returned properties are
            // merged into Properties.
            Task<IList<TagProperty>, Quality> taskTagReadProperty = new Task<IList<TagProperty>, Quality>(_client.TaskQueue,
                (Task<IList<TagProperty>, Quality> myTask) =>
                {
                    RemoteTag tag = ResolveClientTag();
                    _client.TagReadProperty(myTask, tag, propertyIds);
                });
            taskTagReadProperty.CompleteManually = true;
            taskTagReadProperty.Completed.Register(_taskQueue, HandleReadPropertyCompletedEvent);

            return taskTagReadProperty;
        }

        public Task<TagValue> TagRead(string elementName, IList<PSIAttribute> attributes)
        {
            Task<TagValue> readTask = new Task<TagValue>(_client.TaskQueue,
                (Task<TagValue> myTask) =>
                {
                    RemoteTag tag = ResolveClientTag();
                    _client.TagRead(myTask, tag, elementName, attributes);
                });
            // No Completed handler is attached, so the result is available only from the task
            // itself.
            readTask.CompleteManually = true;

            return readTask;
        }

        public override void Resolve()
        {
            Task resolveTask = new Task(_client.TaskQueue,
                (Task myTask) =>
                {
                    // Go grab the resolvable object if not already obtained ...
                    ResolveClientTag();
                });
            resolveTask.Enqueue();
        }

        public override void Unresolve()
        {
            Task unresolveTask = new Task(_client.TaskQueue,
                (Task myTask) =>
                {
                    // Go call the client API      
                    if (_tag != null)
                    {
                        _tag.Unresolve();
                    }
                });
            unresolveTask.Enqueue();
        }

        /// <summary>
        /// Every added proxy is kept, duplicates included. TagWrite and write completion iterate
        /// all of them.
        /// </summary>
        public override void AddSubscription(ISubscription subscription)
        {
            // Maintain ALL subscription proxies (in case of multiple disconnect ..)
            _subscriptionProxies.Add((RemoteSubscriptionProxy)subscription);

            // No check for duplication; just schedule each time ...
            Task tskAddSubscription = new Task(_client.TaskQueue, (Task myTask) =>
            {
                // Resolve the tag (creates remote tag if necessary)
                RemoteTag tag = ResolveClientTag();

                // Add the subscription to the underlying tag ...
                tag.AddSubscription(subscription);
            });
            tskAddSubscription.Enqueue();
        }

        public override void RemoveSubscription(ISubscription subscription)
        {
            // No check for duplication; just schedule each time ...
            Task tskRemoveSubscription = new Task(_client.TaskQueue, (Task myTask) =>
            {
                // If the tag was never resolved or has been unhooked, nothing is removed on the
                // remote side.
                if (_tag != null)
                {
                    // Remove the subscription to the underlying tag ...
                    _tag.RemoveSubscription(subscription);

                    // Unresolve the tag ...
                    _tag.Unresolve();
                }
            });
            // The remote removal is queued, while the proxy list changes immediately on the
            // caller's thread. List.Remove drops only the first occurrence of a duplicate.
            tskRemoveSubscription.Enqueue();

            // Don't maintain the subscription proxies (in case of multiple reconnects ..)
            _subscriptionProxies.Remove((RemoteSubscriptionProxy)subscription);
        }

        /// <summary>
        /// Handle the StatusChanged event from the real modelled tag.  Create a new task
        /// to deal with the change in status.
        /// </summary>
        private void OnStatusChanged(RemoteTag tag)
        {
            // The tag is unhooked before its data is read. The tag argument is still usable for
            // the reads below.
            if (tag.Status == RemoteTagStatus.Disposed || tag.Status == RemoteTagStatus.Evicted)
            {
                // Sever the link between the two objects so the ClientTag can be garbage
                // collected (i.e. break the refcount cycles).
                UnhookClientTag();
            }

            // Pull out the data so it can be set on the caller's task
            RemoteTagStatus status = tag.Status;
            TypeDescriptor dataType = tag.DataType;
            // The list is copied so the queued task is unaffected by later changes to
            // tag.PropertyIds.
            IList<PropertyId> propertyIds = null; // this can be set to null, so a small copy is enough
            if (tag.PropertyIds != null)
                propertyIds = new List<PropertyId>(tag.PropertyIds);

            // Create a task to hold the data ...
            Task genericSetStatus = new Task(_taskQueue, (Task t) =>
            {
                // The data is snapshotted on the calling thread and applied on the proxy's queue.
                HandleStatusChangedEvent(status, propertyIds, dataType);
            });
            genericSetStatus.Enqueue();
        }

        /// <summary>
        /// This is called via the generic task to deal with a status change on the remote
        /// tag corresponding to this local tag.
        /// </summary>
        private void HandleStatusChangedEvent(RemoteTagStatus status, IList<PropertyId> propertyIds, TypeDescriptor dataType)
        {
            // Save the data ...
            _propertyIds = propertyIds;
            _type = dataType;

            // Now see if the event needs to be passed up ...
            if (_status != status)
            {
                // StatusChanged is raised only on an actual change. The property ids and type
                // above are updated every time.
                _status = status;

                if (StatusChanged != null)
                {
                    StatusChanged(this);
                }
            }
        }

        private void HandleWriteCompletedEvent(ITask completedTask)
        {
            Task<TagWriteStatus, IList<PSIAttribute>> taskTagWrite = completedTask as Task<TagWriteStatus, IList<PSIAttribute>>;
            TagWriteStatus writeStatus = taskTagWrite.Prop1;
            IList<PSIAttribute> attributes = taskTagWrite.Prop2;

            // Get the attributes from the list
            ScalingMode scalingMode = PSIAttribute.GetScalingMode(attributes);

            // Pass the notification to all the subscription proxies
            foreach (RemoteSubscriptionProxy subProxy in _subscriptionProxies)
            {
                // The write status goes to every proxy, including those whose element did not
                // match the write.
                subProxy.OnLocalWriteCompleted(writeStatus, scalingMode);
            }

            // deregister, to allow garbage collection
            taskTagWrite.Completed.Unregister(HandleWriteCompletedEvent);
        }

        private void HandleReadPropertyCompletedEvent(ITask completedTask)
        {
            Task<IList<TagProperty>, Quality> readPropertyTask = completedTask as Task<IList<TagProperty>, Quality>;

            // Copy the properties back in case they're interested ...
            if (readPropertyTask.Prop1 != null)
            {
                foreach (TagProperty property in readPropertyTask.Prop1)
                {
                    _properties[property.Id] = property;
                }
            }

            // deregister, to allow garbage collection
            readPropertyTask.Completed.Unregister(HandleReadPropertyCompletedEvent);
        }

        private void HookupClientTag(RemoteTag tag)
        {
            // Only the first resolved tag is hooked. Once unhooked after Disposed or Evicted, the
            // next resolve hooks a tag again.
            if (_tag == null)
            {
                _tag = tag;

                _tag.StatusChanged += OnStatusChanged;

                // Update proxy status based on the underlying tag status
                OnStatusChanged(tag);
            }
        }

        private void UnhookClientTag()
        {
            if (_tag != null)
            {
                _tag.StatusChanged -= OnStatusChanged;

                _tag = null;
            }
        }

        private RemoteTag ResolveClientTag()
        {
            // ResolveTag is called on every use. The cast throws if the result is not a RemoteTag.
            RemoteTag tag = (RemoteTag)_client.ResolveTag(Reference);
            HookupClientTag(tag);
            return tag;
        }

        public event StatusChangedEventHandler StatusChanged;
    }
}
