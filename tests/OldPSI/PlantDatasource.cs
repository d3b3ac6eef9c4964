/*
 * Provides an in-memory datasource and its tags for PSI tests. PlantDatasource starts with one
 * tag, "Pump1.Speed", set to 12.5. Reads, writes and property reads finish synchronously: the
 * callback runs before the Begin method returns, and the End method reads the result from
 * AsyncState. A write replaces the tag's value and passes the new value to each of the tag's
 * active subscriptions. The static Instance lets tests reach the plug-in that the host created.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Torleren.Platform.Threading;

namespace OldPSI
{
    /// <summary>
    /// A datasource plug-in with dynamic tags: each tag holds a double, written values are kept,
    /// and every subscription hears of each change.
    /// </summary>
    [ServiceImplementer, ImplementsService(typeof(IDatasource))]
    public class PlantDatasource : ServiceProviderDescriptor, IDatasource
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed datasource.
        /// </summary>
        internal static PlantDatasource Instance;
        /// <summary>
        /// Keys are compared ignoring case, so "pump1.speed" finds the same tag.
        /// </summary>
        internal readonly Dictionary<string, PlantTag> Tags = new Dictionary<string, PlantTag>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Records each shutdown mode in the order Shutdown is called.
        /// </summary>
        internal readonly List<DatasourceShutdownMode> Shutdowns = new List<DatasourceShutdownMode>();
        private bool _online = true;

        public PlantDatasource()
        {
            Instance = this;
            Tags.Add("Pump1.Speed", new PlantTag("Pump1.Speed", 12.5));
        }

        public string Name { get { return ServiceName; } }
        public bool OnlineStatus { get { return _online; } }
        /// <summary>
        /// Fixed at 3. It is reported as DatasourcePriority in TagExists replies and passed with
        /// status changes.
        /// </summary>
        public short Priority { get { return 3; } }
        public bool SupportsDynamicTags { get { return true; } }
        public bool WriteLocal { get { return false; } }
        public void Shutdown(DatasourceShutdownMode mode) { Shutdowns.Add(mode); }
        public event EventHandler<StatusChangedEventArgs> OnStatusChanged;

        /// <summary>
        /// The flag is cleared before the event is raised, so handlers already see OnlineStatus as
        /// false.
        /// </summary>
        internal void GoOffline()
        {
            _online = false;
            OnStatusChanged(this, new StatusChangedEventArgs(false, Priority));
        }

        public ITag ResolveTag(TagReference reference)
        {
            PlantTag tag;
            // Returns null for a name that is not in Tags.
            return Tags.TryGetValue(reference.TagName, out tag) ? tag : null;
        }

        public bool TagExists(TagReference reference) { return Tags.ContainsKey(reference.TagName); }
        /// <summary>
        /// Tags are never evicted.
        /// </summary>
        public bool EvictTag(ITag tag) { return false; }
        public void InitialiseService() { }
        public void FinaliseService() { }
        public ServiceState ServiceState { get { return ServiceState.Running; } }
    }

    internal sealed class PlantTag : ITag
    {
        private readonly TagReference _reference;
        internal readonly List<PlantSubscription> Subscriptions = new List<PlantSubscription>();
        internal TagValue Value;

        internal PlantTag(string name, double value)
        {
            _reference = new TagReference(name);
            Value = new TagValue(new PSIValue<double>(value), Quality.GoodGeneral);
        }

        /// <summary>
        /// Each change carries GoodGeneral quality. Subscriptions are copied first, so a handler
        /// that unsubscribes does not disturb the loop.
        /// </summary>
        internal void Set(double value)
        {
            Value = new TagValue(new PSIValue<double>(value), Quality.GoodGeneral);
            foreach (PlantSubscription subscription in Subscriptions.ToArray())
                subscription.Changed(Value);
        }

        public TagReference Reference { get { return _reference; } }
        public TypeDescriptor DataType { get { return new TypeDescriptor(TypeCode.Double, 1); } }
        public IList<PropertyId> Properties { get { return new List<PropertyId> { PropertyId.Units }; } }
        public bool IsEvicted { get { return false; } }

        /// <summary>
        /// Attributes and the active flag are ignored. Every new subscription starts active.
        /// </summary>
        public ISubscription Subscribe(IList<PSIAttribute> attributes, bool active)
        {
            PlantSubscription subscription = new PlantSubscription(this);
            Subscriptions.Add(subscription);
            return subscription;
        }

        public ICancellableAsyncResult BeginRead(IList<PSIAttribute> attributes, CancellableAsyncCallback callback)
        {
            return Complete(callback, Value);
        }

        public TagValue EndRead(ICancellableAsyncResult context) { return (TagValue)context.AsyncState; }

        public ICancellableAsyncResult BeginWrite(IPSIValue value, int[] indices, IList<PSIAttribute> attributes, CancellableAsyncCallback callback, object sender)
        {
            // Only element 0 of the written value is used, read as a double. Indices, attributes
            // and sender have no effect.
            Set(value.GetAsDouble(0));
            return Complete(callback, new TagWriteStatus(OperationStatus.Succeeded));
        }

        public TagWriteStatus EndWrite(ICancellableAsyncResult context) { return (TagWriteStatus)context.AsyncState; }

        public ICancellableAsyncResult BeginReadProperties(IList<PropertyId> propertyIds, CancellableAsyncCallback callback)
        {
            // No properties are read. EndReadProperties always returns an empty list with good
            // quality, whatever ids were asked for.
            return Complete(callback, null);
        }

        public IList<TagProperty> EndReadProperties(ICancellableAsyncResult context, out Quality tagQuality)
        {
            tagQuality = Quality.GoodGeneral;
            return new List<TagProperty>();
        }

        public void Unresolve() { }
        public event EventHandler<PropertyChangedEventArgs> OnPropertyChanged { add { } remove { } }

        /// <summary>
        /// Runs the callback on the calling thread before returning the result, so
        /// CompletedSynchronously and IsCompleted are always true.
        /// </summary>
        private static ICancellableAsyncResult Complete(CancellableAsyncCallback callback, object result)
        {
            Done done = new Done(result);
            callback(done);
            return done;
        }

        private sealed class Done : ICancellableAsyncResult
        {
            internal Done(object state) { AsyncState = state; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    internal sealed class PlantSubscription : ISubscription
    {
        private readonly PlantTag _tag;
        internal bool Active = true;

        internal PlantSubscription(PlantTag tag) { _tag = tag; }

        /// <summary>
        /// Inactive subscriptions and those without a handler drop the change. Deactivate holds
        /// back notifications without unsubscribing.
        /// </summary>
        internal void Changed(TagValue value)
        {
            if (Active && OnValueChanged != null)
                OnValueChanged(this, new ValueChangedEventArgs(value));
        }

        public ITag Tag { get { return _tag; } }
        public IList<PSIAttribute> Attributes { get { return new List<PSIAttribute>(); } }
        public SubscriptionState State { get { return default(SubscriptionState); } }
        public SubscriptionQuality Quality { get { return SubscriptionQuality.Subscribed; } }
        /// <summary>
        /// Gives the tag's current value, not the last value that was notified.
        /// </summary>
        public void ReadValue(ref TagValue valueHolder) { valueHolder = _tag.Value; }
        public void Activate() { Active = true; }
        public void Deactivate() { Active = false; }
        /// <summary>
        /// Removes the subscription from its tag, so later Set calls skip it.
        /// </summary>
        public void Unsubscribe() { _tag.Subscriptions.Remove(this); }
        public event EventHandler<ValueChangedEventArgs> OnValueChanged;
        public event EventHandler<SubscriptionQualityChangedEventArgs> OnSubscriptionQualityChanged { add { } remove { } }
    }
}
