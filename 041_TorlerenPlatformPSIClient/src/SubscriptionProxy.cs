using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using System.Collections.Generic;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// A logical subscription that is associated with a tag element that may be
    /// subscribed.
    /// </summary>
    public class SubscriptionProxy : BaseSubscription
    {
        /// <summary>
        /// The task queue used to publish events on.
        /// </summary>
        private readonly ITaskQueue _taskQueue;

        /// <summary>
        /// Flag that indicates whether any value change was processed from the
        /// remote device.
        /// </summary>
        private bool _hasValueChanged;

        /// <summary>
        /// Initializes a new instance of the SubscriptionProxy class.
        /// </summary>
        /// <param name="taskQueue">The client's task queue used by this subscription proxy.</param>
        /// <param name="tagReference">The reference of the tag.</param>
        /// <param name="tagElementName">The tag element name of the subscription item.</param>
        /// <param name="attributes">The list of attributes passed at subscription time.</param>
        public SubscriptionProxy(ITaskQueue taskQueue, TagReference tagReference, string tagElementName, IList<PSIAttribute> attributes) :
            base(tagReference, tagElementName, attributes)
        {
            // The queue is kept for callers through TaskQueue; this class does not enqueue
            // anything itself.
            _taskQueue = taskQueue;
        }

        /// <summary>
        /// Initializes a new instance of the SubscriptionProxy class.
        /// </summary>
        /// <param name="taskQueue">The client's task queue used by this subscription proxy.</param>
        /// <param name="value">The initial value used by subscription.</param>
        public SubscriptionProxy(ITaskQueue taskQueue, TagValue value) : 
            base(value)
        {
            // This constructor leaves the attributes and element reference unset and starts from
            // the given value.
            _taskQueue = taskQueue;
        }

        /// <summary>
        /// The flag that specifies whether the value has changed.
        /// </summary>
        public bool HasValueChanged
        {
            // Only SetValue sets this to true; this class never clears it, so resetting is up to
            // the caller.
            get { return _hasValueChanged; }
            set { _hasValueChanged = value; }
        }

        /// <summary>
        /// The client's task queue for synchronization.
        /// </summary>
        public ITaskQueue TaskQueue
        {
            get { return _taskQueue; }
        }

        /// <summary>
        /// See <see cref="BaseSubscription" />.  
        /// </summary>
        public override ITag Tag
        {
            // This subscription type never carries a tag.
            get { return null; }
        }

        /// <summary>
        /// Sets the value of the subscription and notifies any listerners 
        /// accordingly for a value change to the subscription.
        /// </summary>
        /// <param name="value">The new tag value.</param>
        protected void SetValue(TagValue value)
        {
            // The value and flag are stored before listeners run, so handlers see the new value
            // and HasValueChanged set to true.
            Value = value;
            _hasValueChanged = true;
            OnValueChanged(this);
        }
    }
}
