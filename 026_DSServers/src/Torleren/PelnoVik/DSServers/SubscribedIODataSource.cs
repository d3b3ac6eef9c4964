/*
 * Answers tag reads from cached subscriptions instead of polling. ReadTag reuses the tag's
 * subscription or creates one through a proxy. When the subscription has data, the read completes
 * at once. Otherwise the read is parked until the first ValueChanged event or a timeout, whichever
 * comes first. Every completed read stamps the subscription's last-use time and schedules an
 * eviction check. That check unsubscribes the tag only if the subscription has been idle for the
 * eviction period and has no parked reads. Four dictionaries shared by these methods tie each tag
 * to its subscription, parked reads, initial-read handler and proxy.
 */
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using ITag = Torleren.Platform.PSI.Server.ITag;
using ISubscription = Torleren.Platform.PSI.Server.ISubscription;
using Torleren.Platform.Tasks;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Torleren.PelnoVik.DSServers
{
    public partial class SubscribedIODataSource : IODataSource
    {
        public override bool IsPolled
        {
            // The getter's bool is marshalled as a single byte for unmanaged callers.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The base read runs first. Subscription work happens only when both Tag and TagElement
        /// are set, so otherwise the task keeps whatever the base read left.
        /// </summary>
        protected override void ReadTag(Task<ReadTagData, TagValue> task)
        {
            base.ReadTag(task);

            ReadTagData tagData = task.Prop1;
            if ((tagData.Tag != null) && (tagData.TagElement != null))
            {
                ITag tag = tagData.Tag;
                ISubscription readSubscription = null;

                if (_tagToSubscription.TryGetValue(tag, out readSubscription))
                {
                    // We're already subscribed to the tag.
                    CompleteReadTask(readSubscription, task);
                }
                else
                {
                    // We still haven't subscribed the tag, so create a subscription for it.
                    readSubscription = CreateReadSubscription(tag);

                    // A new subscription whose quality is anything other than
                    // BadWaitingForInitialData already has data, so the read is answered
                    // immediately.
                    if (readSubscription.Value.Quality != Quality.BadWaitingForInitialData)
                    {
                        CompleteReadTask(readSubscription, task);
                    }
                    else
                    {
                        // We're waiting for the first event to come through. When it
                        // does, we'll return the value and quality for the task
                        // immediately, rather than waiting for the update period.
                        HookInitialRead(readSubscription, task);
                    }
                }
            }
            GC.KeepAlive(this);
            return;
        }

        protected override void Stop(Task task)
        {
            base.Stop(task);
            return;
        }

        /// <summary>
        /// Fills Prop2 from the tag element's current value, not from the subscription. It also
        /// refreshes the subscription's idle clock and re-records the tag mapping, which is how a
        /// newly created subscription enters the cache.
        /// </summary>
        private void CompleteReadTask(ISubscription readSubscription, Task<ReadTagData, TagValue> readTask)
        {
            ReadTagData tagData = readTask.Prop1;
            ITagElement tagElement = tagData.TagElement;
            ITag tag = tagData.Tag;
            ((BaseSubscription)readSubscription).TimeLastUsed = Environment.TickCount;
            _tagToSubscription[tag] = readSubscription;

            Task<ISubscription> task = new Task<ISubscription>(readSubscription, TaskQueue, new TaskMethod<ISubscription>(this.EvictSubscription));
            // For example, _evictionPeriod 60 schedules the check after 61000 ms; the extra second
            // lets the elapsed time reach the period. Each read queues its own check, and only the
            // latest TimeLastUsed decides.
            DelayedEnqueueManager.EnqueueDelayed(task, (_evictionPeriod + 1) * 1000);

            IPSIValue valueToUse = (tagElement.Value).Value;
            // With a scaler, the raw value is converted using the scaling mode and rounding taken
            // from this read's attributes. Quality and timestamps stay those of the raw element.
            if (tagElement.ValueScaler != null)
            {
                // section for handling scaling request
                ScalingMode scalingMode = PSIAttribute.GetScalingMode(tagData.Attributes);
                bool roundToFormat = PSIAttribute.GetRoundToFormat(tagData.Attributes);
                IPSIValue scaledValue = null;
                tagElement.ValueScaler.ConvertValueFromRawToScaled((tagElement.Value).Value, out scaledValue, scalingMode, roundToFormat);

                // set value to be used
                valueToUse = scaledValue;
            }

            readTask.Prop2 = new TagValue(valueToUse, (tagElement.Value).Quality, (tagElement.Value).Timestamp, (tagElement.Value).QualityTimestamp, (tagElement.Value).ValueTimestamp);

            GC.KeepAlive(this);
            return;
        }

        private ISubscription CreateReadSubscription(ITag tag)
        {
            IList<PSIAttribute> attributes = new List<PSIAttribute>(2);
            // The update period is _subscriptionRate, and PeerId is empty.
            attributes.Add(new PSIAttribute(AttributeId.UpdatePeriod, new PSIValue<int>(_subscriptionRate), true));
            attributes.Add(new PSIAttribute(AttributeId.PeerId, new PSIValue<string>(""), true));

            ISubscription subscription = null;
            // The proxy is kept in _readProxies so EvictSubscription can hand the same proxy back
            // to Unsubscribe.
            SubscriptionProxy proxy = new SubscriptionProxy(tag.Name, "", this, TaskQueue);
            tag.Subscribe(proxy, attributes, true, out subscription);
            _readProxies[subscription] = proxy;

            // Support peer subscribe messaging
            SubscribeDevice(subscription, attributes);

            return subscription;
        }

        private void HookInitialRead(ISubscription readSubscription, Task<ReadTagData, TagValue> readTask)
        {
            // Keeps the task open after this method returns; FinishInitialRead calls Complete
            // later.
            readTask.CompleteManually = true;

            // Only the first parked read attaches a handler; later reads just join the list,
            // giving one handler per subscription.
            if (!_pendingReadTasks.ContainsKey(readSubscription))
            {
                // This is the first pending read for this subscription, so add
                // the list and an event handler to the subscription
                _pendingReadTasks[readSubscription] = new List<Task<ReadTagData, TagValue>>();
                // The event arguments are ignored, because CompleteReadTask re-reads the value
                // from the tag element.
                SubValueChangedEventHandler handler = (newValue, qualityChanged, transactionId, serverClientUpdateMode) => CompleteInitialRead(readSubscription, newValue, qualityChanged, transactionId, serverClientUpdateMode);
                _initialReadHandlers[readSubscription] = handler;
                readSubscription.ValueChanged += handler;
            }

            _pendingReadTasks[readSubscription].Add(readTask);

            // Upon the timeout all pending reads for the subscription are
            // completed with the current value and the event handler is removed.
            Task<ISubscription> timeoutTask = new Task<ISubscription>(readSubscription, TaskQueue, new TaskMethod<ISubscription>(this.CancelInitialRead));
            // For example, _subscriptionTimeout 10 fires after 11000 ms. Once the reads have been
            // finished, later timeouts find no list and do nothing.
            DelayedEnqueueManager.EnqueueDelayed(timeoutTask, (_subscriptionTimeout + 1) * 1000);
            GC.KeepAlive(this);
            return;
        }

        private void CompleteInitialRead(ISubscription subscription, TagValue newValue, [MarshalAs(UnmanagedType.U1)] bool qualityChanged, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            FinishInitialRead(subscription);
            return;
        }

        private void CancelInitialRead(Task<ISubscription> task)
        {
            FinishInitialRead(task.Prop1);
            GC.KeepAlive(this);
            return;
        }

        private void EvictSubscription(Task<ISubscription> task)
        {
            ISubscription subscription = task.Prop1;
            // The unsigned difference survives TickCount wrapping. With TimeLastUsed
            // int.MaxValue-500 and TickCount int.MinValue+499, the difference is 1000 ms, which is
            // 1 second.
            if ((int)((uint)(Environment.TickCount - ((BaseSubscription)subscription).TimeLastUsed) / 1000u) >= _evictionPeriod)
            {
                ISubscription current = null;
                // Eviction is skipped while initial reads are parked, or if the tag now maps to a
                // different subscription.
                if (!_pendingReadTasks.ContainsKey(subscription) && _tagToSubscription.TryGetValue(subscription.Tag, out current) && current == subscription)
                {
                    _tagToSubscription.Remove(subscription.Tag);
                    ISubscription removed;
                    subscription.Tag.Unsubscribe(_readProxies[subscription], out removed);
                    _readProxies.Remove(subscription);
                    UnsubscribeDevice(subscription);
                }
            }
        }

        /// <summary>
        /// Completes every parked read, then detaches and forgets the handler. Whichever of the
        /// event or the timeout arrives second finds no entry and does nothing.
        /// </summary>
        private void FinishInitialRead(ISubscription subscription)
        {
            IList<Task<ReadTagData, TagValue>> readTasks = null;

            if (_pendingReadTasks.TryGetValue(subscription, out readTasks))
            {
                foreach (var readTask in readTasks)
                {
                    CompleteReadTask(subscription, readTask);
                    readTask.Complete();
                }

                _pendingReadTasks.Remove(subscription);
                subscription.ValueChanged -= _initialReadHandlers[subscription];
                _initialReadHandlers.Remove(subscription);
            }

            GC.KeepAlive(this);
            return;
        }

        /// <summary>
        /// Holds at most one cached subscription per tag.
        /// </summary>
        private IDictionary<ITag, ISubscription> _tagToSubscription;
        /// <summary>
        /// An entry exists only while a subscription awaits initial data, and its presence blocks
        /// eviction.
        /// </summary>
        private IDictionary<ISubscription, IList<Task<ReadTagData, TagValue>>> _pendingReadTasks;
        private int _subscriptionRate;
        /// <summary>
        /// Idle seconds after which a subscription may be evicted.
        /// </summary>
        private int _evictionPeriod;
        /// <summary>
        /// Seconds a parked read waits before it is completed with whatever value the tag element
        /// holds.
        /// </summary>
        private int _subscriptionTimeout;
    }
}
