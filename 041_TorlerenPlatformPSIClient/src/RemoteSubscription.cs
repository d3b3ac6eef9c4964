/*
 * Holds the value of one remote tag element and keeps it registered with the resolver's default
 * SubscriptionDispatcher while proxies are attached. UpdateTagInfo follows the tag's
 * RemoteTagStatus: it subscribes under the new remote key when the tag changes, and it lowers the
 * quality while the tag is unresolved, evicted or offline. Notify takes remote value changes,
 * SetStale marks the value stale, and a delayed CheckForTimeout marks it BadGeneral if no data has
 * arrived by then. Each change raises ValueChanged. A count of attached RemoteSubscriptionProxy
 * objects decides when the dispatcher registration is dropped.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Tasks;
using CG_Logging = Torleren.Platform.Logging;


namespace Torleren.Platform.PSI.Client
{
    ///<summary>
    ///Concrete class for subscriptions.
    ///</summary>
    internal class RemoteSubscription : BaseSubscription
    {
        /// <summary>
        /// Extended substatus written by SetStale. Comparing against it makes repeated stale
        /// marking do nothing.
        /// </summary>
        private const byte ExSubstatusStale = 17;

        private RemoteTagResolver _remoteResolver;
        private short _proxyCount;
        /// <summary>
        /// Read once from ClientSettings when the type is initialized, and shared by all instances.
        /// </summary>
        private static int _waitingForInitialDataTimeout = ClientSettings.Default.SubscriptionWaitingTimeout;
        private RemoteTag _tag;
        /// <summary>
        /// InvalidSubscriptionId means the subscription is not registered with the dispatcher;
        /// Subscribe sets the real id through its out parameter.
        /// </summary>
        private long _subscriptionId = SubscriptionDispatcher.InvalidSubscriptionId;

        ///<summary>
        ///Default Constructor.
        ///</summary>
        public RemoteSubscription(RemoteTagResolver remoteResolver, RemoteTag owner, string tagElementName, IList<PSIAttribute> attributes, DelayedEnqueueManager delayedEnqueueManager) : base(owner.Reference, tagElementName, attributes)
        {
            _tag = owner;
            _remoteResolver = remoteResolver;
            // Runs with tagChanged true and no id yet, so nothing is unsubscribed, and a resolved
            // tag is subscribed under its current key.
            UpdateTagInfo(true, _tag.RemoteTagKey);
            // The timeout check runs once, on the resolver's task queue, after the configured
            // delay.
            delayedEnqueueManager.EnqueueDelayed(new Task(remoteResolver.TaskQueue, CheckForTimeout), _waitingForInitialDataTimeout);
        }

        #region Properties
        public int ProxyCount
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Avoid boxing uint to object")]
            get
            { return _proxyCount;}
        }
        #endregion

        public void UpdateTagInfo(bool tagChanged, RemoteTagKey newRemoteKey)
        {
            // An existing registration is dropped only when the tag changed. The drop uses the
            // tag's current RemoteTagKey, while the new subscription below uses newRemoteKey.
            if (_subscriptionId != SubscriptionDispatcher.InvalidSubscriptionId)
            {
                if (tagChanged)
                {
                    _remoteResolver.DefaultSubscriptionDispatcher.Unsubscribe(_subscriptionId, _tag.RemoteTagKey);
                    _subscriptionId = SubscriptionDispatcher.InvalidSubscriptionId;
                }
            }

            switch (_tag.Status)
            {
                case RemoteTagStatus.Unresolved:
                case RemoteTagStatus.Evicted:
                    {
                        // A value that is already Bad takes the tag's last resolve quality; any
                        // other value gets VQ_BAD_LASTKNOWN_QUALITY. In both cases SetValueQuality
                        // keeps the data and timestamps.
                        if (Value.Quality.GeneralStatus == QualityGeneral.Bad)
                        {
                            SetValueQuality(_tag.LastResolveQuality);
                        }
                        else
                        {
                            SetValueQuality(VQ_BAD_LASTKNOWN_QUALITY);
                        }
                    }
                    break;
                case RemoteTagStatus.ResolvedOffline:
                    // An offline tag is still subscribed when the tag changes, after a value that
                    // is not Bad is lowered to VQ_BAD_LASTKNOWN_QUALITY.
                    if (tagChanged)
                    {
                        if (Value.Quality.GeneralStatus != QualityGeneral.Bad)
                        {
                            SetValueQuality(VQ_BAD_LASTKNOWN_QUALITY);
                        }
         
                        _remoteResolver.DefaultSubscriptionDispatcher.Subscribe(this, newRemoteKey, out _subscriptionId);
                    }
                    break;

                case RemoteTagStatus.ResolvedOnline:
                    if (tagChanged)
                    {
                        _remoteResolver.DefaultSubscriptionDispatcher.Subscribe(this, newRemoteKey, out _subscriptionId);
                    }
                    break;
                    
                // These states change neither the dispatcher registration nor the quality.
                case RemoteTagStatus.Initialising:
                case RemoteTagStatus.Disposed:
                    break;
            }
        }

        public void AddSubscriptionProxy(RemoteSubscriptionProxy proxy)
        {
            // The count, not a list of proxies, decides when the dispatcher registration ends.
            _proxyCount++;
            proxy.HookSubscription(this);
        }

        public void RemoveSubscriptionProxy(RemoteSubscriptionProxy proxy)
        {
            // The proxy stops listening to ValueChanged before the count is checked.
            proxy.UnHookSubscription();

            _proxyCount--;

            if (_proxyCount < 0)
            {
                throw new InvalidOperationException("More subscriptions have been removed than added");
            }

            // Example: adding two proxies gives 2. Removing one leaves 1, and the registration
            // stays. Removing the second reaches 0 and unsubscribes. AddSubscriptionProxy does not
            // subscribe again; that needs UpdateTagInfo with tagChanged true.
            if (_proxyCount == 0)
            {
                if (_subscriptionId != SubscriptionDispatcher.InvalidSubscriptionId)
                {
                    _remoteResolver.DefaultSubscriptionDispatcher.Unsubscribe(_subscriptionId, _tag.RemoteTagKey);
                    _subscriptionId = SubscriptionDispatcher.InvalidSubscriptionId;
                }
            }
        }

        public void SetStale(long currentTime)
        {
            var quality = Value.Quality;
            // Only the first call after the quality loses this marker has an effect. The value and
            // timestamps are kept, and only the extended substatus changes.
            if (quality.ExtendedSubstatus != ExSubstatusStale)
            {
                if (CG_Logging.Logger.ShouldLog(30, System.Diagnostics.TraceEventType.Verbose, "PSIClient"))
                {
                    string logString = string.Format("Tag {0} setting extended quality to stale", _tag.Reference.TagName);
                    CG_Logging.Logger.Trace(30, System.Diagnostics.TraceEventType.Verbose, "PSIClient", "", logString);
                }
                
                quality = Value.Quality;
                quality.ExtendedSubstatus = ExSubstatusStale;
                Value = new TagValue(Value.Value, quality, Value.Timestamp, Value.QualityTimestamp, Value.ValueTimestamp);
                OnValueChanged(this);                
            }
        }

        #region BaseSubscription Members
        public override ITag Tag
        {
            get { return _tag; }
        }
        #endregion


        /// <summary>
        /// remote value change notification
        /// </summary>
        internal void Notify(TagValue value)
        {
            // Values still carrying the initial quality, and values equal to the current one, are
            // ignored, so listeners see no duplicate ValueChanged.
            if (value.Quality != VQ_INITIAL_VALUE_QUALITY && Value != value)
            {
                Value = value;
                if (CG_Logging.Logger.ShouldLog(30, System.Diagnostics.TraceEventType.Verbose, "PSIClient"))
                {
                    CG_Logging.Logger.Trace(30, System.Diagnostics.TraceEventType.Verbose, "PSIClient", "", "client's subscription value changed remotely (tag, subId, value, valueQuality)", _tag.Reference, _subscriptionId, Value.Value, Value.Quality);
                }
                OnValueChanged(this);
            }
        }

        private void SetValueQuality(Quality newQuality)
        {
            // Raises ValueChanged only when the quality actually changes, keeping the value and
            // all three timestamps.
            if (Value.Quality != newQuality)
            {
                if (CG_Logging.Logger.ShouldLog(30, System.Diagnostics.TraceEventType.Verbose, "PSIClient"))
                {
                    CG_Logging.Logger.Trace(30, System.Diagnostics.TraceEventType.Verbose, "PSIClient", "", "client's subscription value quality changed (tag, subId, valueQuality)", _tag.Reference, _subscriptionId, Value.Quality);
                }
                Value = new TagValue(Value.Value, newQuality, Value.Timestamp, Value.QualityTimestamp, Value.ValueTimestamp);
                OnValueChanged(this);
            }
        }

        /// <summary>
        /// Checks for value received, sets VQ to BadGeneral if not
        /// </summary>
        private void CheckForTimeout(Task task)
        {
            // If any value or quality was set before this runs, nothing changes; only a
            // subscription still at the initial quality becomes BadGeneral.
            if (Value.Quality == VQ_INITIAL_VALUE_QUALITY)
            {
                Value = new TagValue(Value.Value, Quality.BadGeneral, Value.Timestamp, Value.QualityTimestamp, Value.ValueTimestamp);
                OnValueChanged(this);
            }
        }
    }
}
