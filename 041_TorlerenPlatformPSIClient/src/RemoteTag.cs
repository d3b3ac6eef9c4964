using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;

using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Logging;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Client
{
    #region RemoteTag class

    /// <summary>
    /// Class representing a remote tag managed by the Peer Status Interface.
    /// </summary>
    internal class RemoteTag : BaseTag
    {
        #region Delegate definitions

        /// <summary>
        /// Delegate definition for tag status change notification.
        /// </summary>
        /// <param name="tag">Reference to the remote tag instance that changed its status.</param>
        public delegate void StatusChangedEventHandler(RemoteTag tag);

        #endregion

        #region Private member variables

        /// <summary>
        /// Null until the tag resolves, and reset to null whenever it unresolves. Every forwarding
        /// path reads it only after checking that the status is a Resolved one.
        /// </summary>
        private RemoteTagKey                                _remoteTagKey;
        private List<RemoteSubscription>                    _subscriptions = new List<RemoteSubscription>();
        private long                                        _initialisationExpiredTime;
        private long                                        _evictionTime;
        private short                                       _pendingTagExistsRequests;
        /// <summary>
        /// Operations that arrive before resolution finishes wait here. ProcessPendingOperations
        /// executes them in arrival order once ResolutionCompleted is true and the status is no
        /// longer Initialising.
        /// </summary>
        private Queue<BaseManualCompletionTask>             _pendingAsyncOperations;
        private int                                         _stalenessPeriod;
        private int                                         _referenceCount;
        private RemoteTagResolver                           _resolver;
        private RemoteTagStatus                             _status;
        /// <summary>
        /// Starts as BadWaitingForInitialData so an Unresolved read or write before any update
        /// still reports a meaningful quality.
        /// </summary>
        private Quality                                     _lastResolveQuality = Quality.BadWaitingForInitialData;
        /// <summary>
        /// Non-null only while a resolve-completion timeout is armed. Setting its Prop1 to true
        /// disarms it, because ResolveCompletionTimeout then does nothing.
        /// </summary>
        private Task<bool>                                  _resolveCompletionTimeoutTask;
        #endregion

        #region Constructors

        public RemoteTag(RemoteTagResolver resolver, TagReference reference)
            : base(reference)
        {
            _resolver = resolver;
            _pendingAsyncOperations = new Queue<BaseManualCompletionTask>();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the tag status changes.
        /// </summary>
        public event StatusChangedEventHandler StatusChanged;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets/sets the time when the tag will transition to Unresolved state due to having been
        /// unresolved for the specified period of time.
        /// </summary>
        public long InitialisationExpiredTime
        {
            get { return _initialisationExpiredTime; }
            set { _initialisationExpiredTime = value; }
        }

        /// <summary>
        /// Gets/sets the time when the tag will transition from Unresolved state to Evicted state due to having a
        /// reference count of zero for the specified period of time.
        /// </summary>
        public long EvictionTime
        {
            get { return _evictionTime; }
            set { _evictionTime = value; }
        }

        /// <summary>
        /// Gets/sets the staleness period associated with the tag.
        /// </summary>
        public int StalenessPeriod
        {
            get { return _stalenessPeriod; }
            set
            {
                // The resolver is told only on a real change and also gets the old period,
                // presumably so it can move the tag between staleness groups.
                int previousStaleness = _stalenessPeriod;
                _stalenessPeriod = value;
                if (previousStaleness != _stalenessPeriod)
                {
                    _resolver.StalenessPeriodChanged(this, previousStaleness);
                }
            }
        }

        /// <summary>
        /// Gets whether the tag is currently in a resolved state
        /// </summary>
        public bool IsResolved
        {
            get { return (_status == RemoteTagStatus.ResolvedOnline) || (_status == RemoteTagStatus.ResolvedOffline); }
        }

        /// <summary>
        /// Gets the current reference count of the tag.
        /// </summary>
        public int RefCount
        {
            get { return _referenceCount; }
        }

        /// <summary>
        /// Gets whether the tag has been evicted.
        /// </summary>
        public bool IsEvicted
        {
            get { return (_status == RemoteTagStatus.Evicted); }
        }

        /// <summary>
        /// Gets the current resolution state of the tag.
        /// </summary>
        public RemoteTagStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Gets Quality recorded during Resolution
        /// </summary>
        public Quality LastResolveQuality
        {
            get { return _lastResolveQuality; }
        }
        #endregion

        #region Public methods
        
        /// <summary>
        /// Reads the value of the tag and its additional attributes.
        /// </summary>
        /// <param name="elementName">Tag element name to read value of</param>
        /// <param name="myTask">Task to complete with the read result</param>
        public void TagRead(string elementName, IList<PSIAttribute> attributes, Task<TagValue> myTask)
        {
            // Initialising always queues. A Resolved tag queues only while TagExists replies are
            // still due. Unresolved answers at once with the quality from the last resolve
            // attempt. Any other state fails with BadGeneral.
            switch (_status)
            {
                case RemoteTagStatus.Initialising:
                    {
                        _pendingAsyncOperations.Enqueue(myTask);
                    }
                    break;

                case RemoteTagStatus.ResolvedOffline:
                case RemoteTagStatus.ResolvedOnline:
                    if (ResolutionCompleted)
                    {
                        SessionProxy session = _remoteTagKey.Session;
                        TagReadRequestMessage request = new TagReadRequestMessage(session.NextMessageId(), elementName, attributes);
                        request.TagHash = _remoteTagKey.TagHash;
                        // The task is finished later by the reply or by the disconnect handler,
                        // not here.
                        session.SendAsyncRequest(request, myTask, HandleDisconnectEventForTagRead);
                    }
                    else
                    {
                        _pendingAsyncOperations.Enqueue(myTask);
                    }
                    break;

                case RemoteTagStatus.Unresolved:
                    {
                        myTask.Prop1 = new TagValue(null, _lastResolveQuality, 0);
                        myTask.Complete();
                    }
                    break;

                case RemoteTagStatus.Disposed:
                default:
                    Logger.Write(string.Format("Cannot perform TagRead operation on tag {0} in state {1}", Reference, _status), 0, TraceEventType.Error, "PSIClient");
                    myTask.Prop1 = new TagValue(null, Quality.BadGeneral, 0);
                    myTask.Complete();
                    break;
            }
        }

        /// <summary>
        /// Writes the supplied value using the supplied attributes to the specified tag.
        /// </summary>
        /// <param name="elementName">Tag element name to write value to</param>
        /// <param name="value">Value to write</param>
        /// <param name="indices">Indices array containing the indices to write to within 
        /// an array based tag, may be null for non-array tags</param>
        /// <param name="attributes">Attributes to attach to the request</param>
        /// <param name="myTask">Task to complete with the write result</param>
        public void TagWrite(string elementName, IPSIValue value, int[] indices, IList<PSIAttribute> attributes, Task<TagWriteStatus, IList<PSIAttribute>> myTask)
        {
            // The attributes are stored on the task before the switch, so a queued write keeps
            // them and every completion path returns them in Prop2.
            myTask.Prop2 = attributes;
            switch (_status)
            {
                case RemoteTagStatus.Initialising:
                    _pendingAsyncOperations.Enqueue(myTask);
                    break;

                case RemoteTagStatus.ResolvedOffline:
                case RemoteTagStatus.ResolvedOnline:

                    if (ResolutionCompleted)
                    {
                        // This may replace value with a converted one, so the request below
                        // carries the converted value.
                        OperationStatus status = PreprocessTagWrite(ref value, indices, attributes);

                        if (status == OperationStatus.Good)
                        {
                            SessionProxy session = _remoteTagKey.Session;
                            TagWriteRequestMessage request = new TagWriteRequestMessage(session.NextMessageId(), elementName, value, indices, attributes);
                            request.TagHash = _remoteTagKey.TagHash;
                            session.SendAsyncRequest(request, myTask, HandleDisconnectEventForTagWrite);

                            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
                                Logger.Write("", "RemoteTag sent TagWriteRequestMessage (element name, value)", 30, TraceEventType.Verbose, "PSIClient", elementName, value.GetAsString(0));
                            
                            // We don't complete the task here. It's completed when a response is received, session disconnects, 
                            // or we timeout.
                        }
                        else
                        {
                            // Immediately failed the write so complete the task directly.
                            myTask.Prop1 = new TagWriteStatus(status, null, false);
                            myTask.Complete();
                        }
                    }
                    else
                    {
                        _pendingAsyncOperations.Enqueue(myTask);
                    }
                    break;

                case RemoteTagStatus.Unresolved:
                    {
                        // The failure reason is mapped from the resolve quality, so the caller
                        // sees, for example, TagNotFound after a BadTagResolveTimeout rather than
                        // a generic error.
                        myTask.Prop1 = new TagWriteStatus(FailedOperationStatusFromQuality(_lastResolveQuality), null, false);
                        myTask.Complete();
                    }
                    break;
                case RemoteTagStatus.Disposed:
                default:
                    Logger.Write(string.Format("Cannot perform TagWrite operation on tag {0} in state {1}", Reference, _status), 0, TraceEventType.Error, "PSIClient");
                    myTask.Prop1 = new TagWriteStatus(OperationStatus.Error, null, false);
                    myTask.Complete();
                    break;
            }
        }

        /// <summary>
        /// Requests that specific tag properties be read.
        /// </summary>
        /// <param name="propertyIds">List of properties to request</param>
        /// <param name="myTask">Task to complete with the read result</param>
        public void TagReadProperty(IList<PropertyId> propertyIds, Task<IList<TagProperty>, Quality> myTask)
        {
            // This is the default result quality. It is overwritten by the reply, the disconnect
            // handler or the no-properties shortcut.
            myTask.Prop2 = _lastResolveQuality;
            switch (_status)
            {
                case RemoteTagStatus.Initialising:
                    {
                        _pendingAsyncOperations.Enqueue(myTask);
                    }
                    return;

                case RemoteTagStatus.ResolvedOffline:
                case RemoteTagStatus.ResolvedOnline:

                    if (ResolutionCompleted)
                    {
                        // When the tag does not hold any of the requested properties, no request
                        // is sent. The task completes with a Good quality and Prop1 is left unset.
                        if (!ContainsProperties(propertyIds))
                        {
                            myTask.Prop2 = new Quality(QualityGeneral.GoodNonSpecific, 1, QualityExtendedSubstatus.None);
                            myTask.Complete();
                            return;
                        }

                        SessionProxy session = _remoteTagKey.Session;
                        ReadPropertiesRequestMessage request = new ReadPropertiesRequestMessage(session.NextMessageId(), propertyIds);
                        request.TagHash = _remoteTagKey.TagHash;
                        session.SendAsyncRequest(request, myTask, HandleDisconnectEventForTagReadProperty);
                    }
                    else
                    {
                        _pendingAsyncOperations.Enqueue(myTask);
                    }
                    break;

                // Unlike a read or write, Prop2 keeps the last resolve quality set above and Prop1
                // stays unset.
                case RemoteTagStatus.Unresolved:
                    Logger.Write(string.Format("Cannot perform TagReadProperty operation on Unresolved tag {0}", Reference), 0, TraceEventType.Error, "PSIClient");
                    myTask.Complete();
                    break;
                case RemoteTagStatus.Disposed:
                default:
                    Logger.Write(string.Format("Cannot perform TagReadProperty operation on tag {0} in state {1}", Reference, _status), 0, TraceEventType.Error, "PSIClient");
                    myTask.Complete();
                    break;
            }
        }

        /// <summary>
        /// Updates the tag with newer tag status from a datasource which
        /// may indicate that the tag has been resolved (online or offline),
        /// deleted or is now unresolved (i.e: unreachable).
        /// </summary>
        /// <param name="newStatus">The new status to set the tag to</param>
        /// <param name="quality">Quality at the time of resolution</param>
        /// <param name="remoteKey">The new remote tag identifying information</param>
        /// <param name="dataType">The new data type of the tag (valid for Resolved states)</param>
        /// <param name="properties">The new properties of the tag (valid for Resolved states)</param>
        public bool UpdateRemoteTagDetails(RemoteTagStatus newStatus, Quality quality, RemoteTagKey remoteKey, TypeDescriptor dataType, IList<PropertyId> properties)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Trace(30, TraceEventType.Verbose, "PSIClient", "", "updating remote tag status (tag, old, new)", Reference, _status, newStatus);
            }
            // The quality is recorded before the Disposed check, so it is updated even when the
            // update is rejected.
            _lastResolveQuality = quality;
            if (_status == RemoteTagStatus.Disposed)
            {
                string message = string.Format(
                                    "Attempt to update disposed tag - {0} {1} {2} {3}",
                                    Reference.ToString(),
                                    remoteKey,
                                    properties == null ? "null" : properties.Count.ToString(),
                                    dataType == null ? "null" : dataType.ToString());
                Logger.Write(message, 0, TraceEventType.Warning, "PSIClient");
                return false;
            }

            switch (newStatus)
            {
                case RemoteTagStatus.ResolvedOnline:
                case RemoteTagStatus.ResolvedOffline:
                    {
                        // A resolution without a key, type or property list cannot serve requests,
                        // so the tag is pushed to Unresolved instead.
                        if (remoteKey == null || properties == null || dataType == null)
                        {
                            string message = string.Format(
                                "Tag {0} was resolved without required information - RemoteKey:{1}, {2} Properties, Type:{3}" ,
                                Reference.ToString(),
                                remoteKey,
                                properties == null ? "null" : properties.Count.ToString(),
                                dataType == null ? "null" : dataType.ToString());

                            Logger.Write(message, 0, TraceEventType.Error, "PSIClient");
                            Unresolve(RemoteTagStatus.Unresolved);
                        }
                        else
                        {
                            Resolve(newStatus, remoteKey, dataType, properties);
                        }
                    }
                    break;

                case RemoteTagStatus.Unresolved:
                case RemoteTagStatus.Evicted:
                case RemoteTagStatus.Disposed:
                case RemoteTagStatus.Initialising:
                    Unresolve(newStatus);
                    break;

                default:
                    Logger.Write(string.Format("Invalid attempt to transition tag {0} to {1} state", Reference.ToString(), newStatus.ToString()), 0, TraceEventType.Error, "PSIClient");
                    return false;
            }

            // A status change can itself complete resolution, for example when the tag comes
            // online with priority 1, so queued work is flushed here. Pending operations survive a
            // move to Initialising.
            if (ResolutionCompleted)
            {
                ProcessPendingOperations();
            }

            return true;
        }

        /// <summary>
        /// Checks subscriptions for stale values and sets their quality to stale where necessary.
        /// </summary>
        public void CheckForStaleValue(long currentTime, long stalenessPeriod)
        {
            TagValue value;

            foreach (RemoteSubscription subscription in _subscriptions)
            {
                value = subscription.Value;
                // Example: with currentTime 10000, a value timestamp of 7000 and a period of 3000,
                // the difference equals the period, so the value is marked stale.
                if (currentTime - value.Timestamp >= stalenessPeriod)
                {
                    subscription.SetStale(currentTime);
                }
            }
        }

        #endregion

        #region Ref counting methods

        /// <summary>
        /// Called by the RemoteTagResolver to increment this tag's reference count.
        /// </summary>
        public override void Resolve()
        {
            // Increment the references count to onboard the tag.
            ++_referenceCount;
        }

        /// <summary>
        /// Called by the RemoteTagResolver to decrement this tag's reference count.
        /// </summary>
        public override void Unresolve()
        {
            // If all references expires, offboard this tag.
            if (--_referenceCount == 0)
            {
                // Eviction happens only on the transition to exactly zero, so each Resolve() must
                // be paired with one Unresolve().
                _resolver.EvictTag(this);
            }
        }

        #endregion

        #region Subscription handling

        public override void AddSubscription(ISubscription proxy)
        {
            IList<PSIAttribute> attributes = proxy.Attributes;

            RemoteSubscription subscription = null;

            string message;

            // Match up subscription proxies from different clients (but the same physical connection)
            // These subscription proxies will all use the same underlying subscription object, to avoid
            // requesting this tag.
            foreach (RemoteSubscription sub in _subscriptions)
            {
                // The element name is compared case-insensitively and the attributes must also
                // match. Proxies that agree on both share one RemoteSubscription.
                if (string.Compare(sub.TagElemRef.TagElementName, proxy.TagElemRef.TagElementName, true) == 0 && sub.AttributesMatch(attributes))
                {
                    subscription = sub;
                    if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
                    {
                        message = string.Format("RemoteTag found a matching subscription TagElement: {0}", proxy.TagElemRef);
                        Logger.Write(message, 30, TraceEventType.Verbose, "PSIClient");
                    }
                    break;
                }
            }

            // If there is no RemoteSubscription object for this tag and set of attributes, create one
            // and add it to the collection.

            if (subscription == null)
            {
                subscription = new RemoteSubscription(_resolver, this, proxy.TagElemRef.TagElementName, attributes, _resolver.DelayedEnqueueManager);
                _subscriptions.Add(subscription);
                if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
                {
                    message = string.Format("RemoteTag created a new Subscription for TagElement: {0}", proxy.TagElemRef);
                    Logger.Write(message, 30, TraceEventType.Verbose, "PSIClient");
                }
            }

            // The cast assumes every proxy handed to a remote tag is a RemoteSubscriptionProxy.
            // Any other type throws InvalidCastException.
            subscription.AddSubscriptionProxy((RemoteSubscriptionProxy)proxy);
        }

        public override void RemoveSubscription(ISubscription proxy)
        {
            RemoteSubscriptionProxy remoteProxy = (RemoteSubscriptionProxy)proxy;
            RemoteSubscription subscription = remoteProxy.Subscription;

            subscription.RemoveSubscriptionProxy(remoteProxy);

            // If this is the last remaining subscription, remove it from the collection.
            if (subscription.ProxyCount == 0)
            {
                // The shared subscription is dropped only after its last proxy has gone.
                _subscriptions.Remove(subscription);
            }
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Gets the remote tag's server-side identifier.
        /// </summary>
        internal RemoteTagKey RemoteTagKey
        {
            get { return _remoteTagKey; }
        }

        /// <summary>
        /// Gets/sets the number of times a TagExists request has been outstanding for this tag
        /// </summary>
        internal short PendingTagExistsRequests
        {
            get { return _pendingTagExistsRequests; }
            set
            {
                if (_pendingTagExistsRequests != value)
                {
                    // Only the step from zero to a positive count arms the timeout. Further
                    // increments while it is armed do not restart it.
                    if (value > 0)
                    {
                        if (_pendingTagExistsRequests == 0)
                        {
                            // Prop1 starts false and becomes true if resolution completes first,
                            // so the delayed callback can tell whether it is still needed.
                            _resolveCompletionTimeoutTask = new Task<bool>(false, _resolver.TaskQueue, ResolveCompletionTimeout);
                            _resolver.DelayedEnqueueManager.EnqueueDelayed(_resolveCompletionTimeoutTask, _resolver.ResolveRetryBackoff);
                        }
                        _pendingTagExistsRequests = value;
                    }
                    else
                    {
                        // Any value of zero or less is stored as zero, so the count never goes
                        // negative.
                        _pendingTagExistsRequests = 0;
                        if (ResolutionCompleted)
                        {
                            ProcessPendingOperations();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether the resolution process is complete for this tag, ie: have we received
        /// a response for all outstanding TagExists requests.
        /// </summary>
        internal bool ResolutionCompleted
        {
            get
            {
                // if we've resolved online, and this is a peer with a datasource and we're a client
                // then we've reached a resolution completion point and don't need to wait for
                // a resolution completion from the other datasources.
                if (_status == RemoteTagStatus.ResolvedOnline && _remoteTagKey.DatasourcePriority == 1)
                {
                    return true;
                }

                if (_pendingTagExistsRequests == 0)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region Event raising helpers

        /// <summary>
        /// Raises the StatusChanged event.
        /// </summary>
        /// <param name="tag">The tag whose status changed.</param>
        protected virtual void OnStatusChanged(RemoteTag tag)
        {
            if (StatusChanged != null)
            {
                StatusChanged(tag);
            }
        }
        
        #endregion

        #region Private methods

        private void Resolve(RemoteTagStatus newStatus, RemoteTagKey remoteKey, TypeDescriptor dataType, IList<PropertyId> properties)
        {
            // This is computed before _remoteTagKey is replaced, so subscriptions learn whether
            // the serving source actually moved.
            bool dataSourceHasChanged = !RemoteTagKey.HaveSameTag(_remoteTagKey, remoteKey);

            // These fields are set before StatusChanged fires, so handlers see the new type and
            // properties. However, RemoteTagKey still returns the old key at that point.
            _type = dataType;
            _propertyIds = properties;

            if (_status != newStatus)
            {
                _status = newStatus;
                OnStatusChanged(this);
            }

            foreach (RemoteSubscription subscription in _subscriptions)
            {
                // Subscriptions receive the new key directly because the field is only updated
                // afterwards.
                subscription.UpdateTagInfo(dataSourceHasChanged, remoteKey);
            }

            _remoteTagKey = remoteKey;
        }

        private void Unresolve(RemoteTagStatus newStatus)
        {
            _type = null;
            _propertyIds = null;

            if (_status != newStatus)
            {
                if (newStatus == RemoteTagStatus.Initialising)
                {
                    // Zeroing this clears any previously scheduled initialisation expiry on
                    // re-entry to Initialising.
                    _initialisationExpiredTime = 0;
                }
                _status = newStatus;
                OnStatusChanged(this);
            }
            
            foreach (RemoteSubscription subscription in _subscriptions)
            {
                // Always reported as a source change with no key, even when the status is
                // unchanged.
                subscription.UpdateTagInfo(true, null);
            }

            _remoteTagKey = null;
        }

        private OperationStatus FailedOperationStatusFromQuality(Quality quality)
        {
            if (quality == Quality.BadClusterDisabled)
            {
                return OperationStatus.ClusterDisabled;
            }
            if (quality == Quality.BadClusterNotFound)
            {
                return OperationStatus.ClusterNotFound;
            }
            if (quality == Quality.BadCommNotInit)
            {
                return OperationStatus.CommsNotInit;
            }
            if (quality == Quality.BadCommBad)
            {
                return OperationStatus.CommsBad;
            }
            if (quality == Quality.SessionNotConnected)
            {
                return OperationStatus.SessionDisconnected;
            }
            if (quality == Quality.BadTagResolveTimeout)
            {
                return OperationStatus.TagNotFound;
            }
            if (quality == Quality.BadInvalidTag)
            {
                return OperationStatus.InvalidTag;
            }
            if (quality == Quality.BadOutOfService)
            {
                return OperationStatus.OutOfService;
            }
            if (quality == Quality.BadNoClusterSpecified)
            {
                return OperationStatus.NoClusterSpecified;
            }
            // Any quality not listed above maps to a generic Error.
            return OperationStatus.Error;
        }

        private OperationStatus PreprocessTagWrite(ref IPSIValue value, int[] indices, IList<PSIAttribute> attributes)
        {
            OperationStatus status = OperationStatus.Good;

            // The conversion targets Double for any non-string tag type. Non-string values pass
            // through unchanged.
            if (value.GetTypeCode() == TypeCode.String && _type.ValueType != TypeCode.String)
            {
                // convert from a string to a value...
                try
                {
                    // A null culture selects regional formatting. Without the regional-format
                    // attribute, InvariantCulture is used, so "1.5" parses the same on every
                    // machine.
                    CultureInfo culture = null;
                    if (!PSIAttribute.GetRegionalFormat(attributes))
                    {
                        culture = CultureInfo.InvariantCulture;
                    }

                    if (value.IsArray)
                    {
                        value = IPSIValue.CreatePSIValueArray(TypeCode.Double, value, culture);
                    }
                    else
                    {
                        value = IPSIValue.CreatePSIValue(TypeCode.Double, value, culture);
                    }
                }
                catch (Exception)
                {
                    // cannot convert the value.
                    Logger.Write("Failed to queue write request for " + Reference + " - the type was invalid and could not be converted", 0, TraceEventType.Error, "PSIClient");
                    status = OperationStatus.TypeMismatch;
                }
            }

            // fix up indices if missing and we have a scalar value...
            if (!DataType.IsArray && indices != null)
            {
                // scalar point and we have an index...
                // we could return the error instantly on the client, but let the server handle things consistently.
                if (indices.Length != 1 || indices[0] != 0)
                {
                    status = OperationStatus.NoArraySupport;
                }
            }

            return status;
        }

        private void HandleDisconnectEventForTagRead(ITask task)
        {
            Task<TagValue> t = (Task<TagValue>)task;

            t.Prop1 = new TagValue(null, Quality.SessionNotConnected, 0);
            t.Complete();
        }

        private void HandleDisconnectEventForTagWrite(ITask task)
        {
            Task<TagWriteStatus, IList<PSIAttribute>> t = (Task<TagWriteStatus, IList<PSIAttribute>>)task;

            t.Prop1 = new TagWriteStatus(OperationStatus.SessionDisconnected, null, false);
            t.Complete();
        }

        private void HandleDisconnectEventForTagReadProperty(ITask task)
        {
            Task<IList<TagProperty>, Quality> t = (Task<IList<TagProperty>, Quality>)task;

            // Only the quality changes. Prop1 remains unset on disconnect.
            t.Prop2 = Quality.SessionNotConnected;
            t.Complete();
        }

        // Processes previously enqueued async operations and completes their associated tasks.
        private void ProcessPendingOperations()
        {
            // While Initialising, the queue and the armed timeout are both left in place.
            if (_status != RemoteTagStatus.Initialising)
            {
                if (_resolveCompletionTimeoutTask != null)
                {
                    // This disarms the pending timeout callback instead of removing it from the
                    // delayed queue.
                    _resolveCompletionTimeoutTask.Prop1 = true;
                    _resolveCompletionTimeoutTask = null;
                }

                if (_pendingAsyncOperations.Count > 0)
                {
                    // enqueue the work to process the operation
                    foreach (BaseManualCompletionTask task in _pendingAsyncOperations)
                    {
                        task.Execute();
                    }
                    // The queue is cleared after the loop because a Queue cannot be modified while
                    // it is being enumerated.
                    _pendingAsyncOperations.Clear();
                }
            }
        }

        private void ResolveCompletionTimeout(Task<bool> task)
        {
            // The callback acts only if resolution did not complete first. It then gives up on
            // outstanding TagExists replies and flushes the queue with whatever status the tag
            // has.
            if (!task.Prop1)
            {
                _pendingTagExistsRequests = 0;
                ProcessPendingOperations();
            }
        }
        #endregion
    }

    #endregion

    #region RemoteTagKey class

    /// <summary>
    /// Identifies a remote tag over a ConnUsrV1 connection.
    /// </summary>
    internal sealed class RemoteTagKey : IEquatable<RemoteTagKey>
    {
        #region Constructors
        
        public RemoteTagKey(SessionProxy session, long tagHash, int datasourceHash, short datasourcePriority, bool datasourceOnline, PeerDataSourceState datasourcePeerState, int datasourceClientHash)
        {
            _session = session;
            _tagHash = tagHash;
            _datasourceHash = datasourceHash;
            _datasourcePriority = datasourcePriority;
            _datasourceOnline = datasourceOnline;
            _datasourcePeerState = datasourcePeerState;
            _datasourceClientHash = datasourceClientHash;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the session proxy the tag belongs to.
        /// </summary>
        public SessionProxy Session
        {
            get { return _session; }
        }

        /// <summary>
        /// Gets the tag's server side key / hash.
        /// </summary>
        public long TagHash
        {
            get { return _tagHash; }
        }

        /// <summary>
        /// Gets/sets the priority supplied by the datasource
        /// </summary>
        public short DatasourcePriority
        {
            get { return _datasourcePriority; }
            set { _datasourcePriority = value; }
        }

        /// <summary>
        /// Gets the datasource that sourced the tag
        /// </summary>
        public int DatasourceHash
        {
            get { return _datasourceHash; }
        }

        /// <summary>
        /// Gets whether the datasource that sourced the tag is online
        /// </summary>
        public bool DatasourceOnline
        {
            get { return _datasourceOnline; }
        }

        /// <summary>
        /// Gets/sets the peer datasource tag state
        /// </summary>
        public PeerDataSourceState DatasourcePeerState
        {
            get { return _datasourcePeerState; }
            set { _datasourcePeerState = value; }
        }

        public int DatasourceClientHash
        {
            get { return _datasourceClientHash; }
        }

        public static int DefaultDatasourceClientHash
        {
            get { return DEFAULT_DATASOURCE_CLIENT_HASH; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Determines if this is a better offer for updating the tag key with
        /// </summary>
        /// <param name="newPriority"></param>
        /// <param name="newOnlineStatus"></param>
        /// <param name="newPeerState"></param>
        /// <returns>true if the new offer is better, false if otherwise</returns>
        public bool IsBetterOffer(short newPriority, bool newOnlineStatus, PeerDataSourceState newPeerState)
        {
            // When both offers have the same online flag, a higher peer state wins, then a lower
            // priority number. Example: the current offer is online, in the same state, with
            // priority 3, and the new offer has priority 1, so the new offer is better.
            if (_datasourceOnline == newOnlineStatus)
            {
                if (_datasourcePeerState < newPeerState)
                {
                    return true;
                }
                else if (_datasourcePeerState == newPeerState)
                {
                    if (_datasourcePriority > newPriority)
                    {
                        return true;
                    }
                }
                else // current peer state is better
                {
                    // new peer state is unknown, keep the current data source
                    if (newPeerState == PeerDataSourceState.Unknown)
                    {
                        // A newer Unknown state never displaces a known one.
                        return false;
                    }
                    // if not unknown and the current peer state is unknown, use the new offer
                    if (_datasourcePeerState == PeerDataSourceState.Unknown)
                    {
                        return true;
                    }
                    // if not unknown and both online are the same, check priority
                    if (_datasourcePriority > newPriority)
                    {
                        return true;
                    }
                }
                // otherwise we stay with the peer source
            }
            else
            {
                // When the online flags differ, the new offer wins only if the current source is
                // offline.
                if (!_datasourceOnline)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Checks if the two supplied remote tag keys reference the same underlying remote tag
        /// </summary>
        /// <param name="key1">The first tag key to check</param>
        /// <param name="key2">The second tag key to check</param>
        /// <returns>true if the remote tag keys reference the same tag; false otherwise.</returns>
        public static bool HaveSameTag(RemoteTagKey key1, RemoteTagKey key2)
        {
            // Two null keys count as the same tag, so an unresolved tag that stays unresolved is
            // not reported as a source change.
            if (key1 == null && key2 == null)
            {
                return true;
            }

            if (key1 != null && key2 != null)
            {
                // Only session identity, tag hash and datasource hash are compared. Priority,
                // online state and peer state may differ for the same tag.
                if ((ReferenceEquals(key1.Session, key2.Session)) &&
                    key1.TagHash == key2.TagHash &&
                    key1.DatasourceHash == key2.DatasourceHash)
                    return true; ;
            }
            
            return false;
        }

        #endregion

        #region IEquatable implementation

        /// <summary>
        /// Determines whether this instance and another specified remote tag key object have the same value.
        /// </summary>
        /// <param name="other">The remote tag key object to compare to this instance.</param>
        /// <returns>true if the value of the value parameter is the same as the value of 
        /// this instance; otherwise, false.</returns>
        public bool Equals(RemoteTagKey other)
        {
			if (ReferenceEquals(other, null))
                return false;

            // Unlike HaveSameTag, this also compares the online flag, priority and client hash,
            // but not the peer state.
            return (ReferenceEquals(_session, other.Session) &&
                    _tagHash == other.TagHash &&
                    _datasourceHash == other.DatasourceHash &&
                    _datasourceOnline == other.DatasourceOnline &&
                    _datasourcePriority == other.DatasourcePriority &&
                    _datasourceClientHash == other.DatasourceClientHash &&                    
                    true);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">An object to compare to this instance.</param>
        /// <returns>true if obj is an instance of RemoteTagKey and equals the value of this
        /// instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return (obj is RemoteTagKey)
                ? Equals((RemoteTagKey)obj)
                : false;
        }

        public override int GetHashCode()
        {
            // Only fields that Equals also compares are used, so keys that are equal always hash
            // alike.
            int hash = _tagHash.GetHashCode();

            if (_session == null)
            {
                hash ^= 0x61E04917; // just plonk a random bunch of bits into the hashcode.
            }
            else
            {
                hash ^= _session.GetHashCode();
            }

            return hash;
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}", _session, _tagHash);
        }
        #endregion

        #region Operator overloads

        /// <summary>
        /// Implements the == operator to determine equality between two RemoteTagKey instances.
        /// </summary>
        /// <param name="target1">The RemoteTagKey instance on the left.</param>
        /// <param name="target2">The RemoteTagKey instance on the right.</param>
        /// <returns>true if the two RemoteTagKeys are equal; otherwise, false.</returns>
        public static bool operator ==(RemoteTagKey target1, RemoteTagKey target2)
        {
            // The null checks use ReferenceEquals to avoid calling this operator recursively.
            return (!ReferenceEquals(target1, null))
                ? target1.Equals(target2)
                : ReferenceEquals(target2, null);
        }

        /// <summary>
        /// Implements the != operator to determine inequality between two RemoteTagKey instances.
        /// </summary>
        /// <param name="target1">The RemoteTagKey instance on the left.</param>
        /// <param name="target2">The RemoteTagKey instance on the right.</param>
        /// <returns>true if the two RemoteTagKeys are not equal; otherwise, false.</returns>
        public static bool operator !=(RemoteTagKey target1, RemoteTagKey target2)
        {
            return !(target1 == target2);
        }

        #endregion

        #region Private member variables

        private SessionProxy _session;
        private long _tagHash;
        private int _datasourceHash;
        private short _datasourcePriority;
        private bool _datasourceOnline;
        private PeerDataSourceState _datasourcePeerState;
        /// <summary>
        /// The default is the static field below, which is never assigned, so it holds zero. The
        /// constructor always overwrites this value.
        /// </summary>
        private int _datasourceClientHash = DEFAULT_DATASOURCE_CLIENT_HASH;

        private static readonly int DEFAULT_DATASOURCE_CLIENT_HASH;

        #endregion
    }

    #endregion
}
