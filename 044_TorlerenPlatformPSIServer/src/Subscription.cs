/*
 * Holds one shared view of a tag element for a group of subscription proxies and decides when an
 * element change is passed on to them. TagBaseElement creates it through the tag and feeds every
 * element change into OnValueChanged; the subscription keeps a scaled copy of the value and raises
 * ValueChanged at once for the immediate update modes, and otherwise for quality changes, for
 * value changes after a timestamp gap or with a transaction id, or once after a delay scheduled on
 * the data source's DelayedEnqueueManager. Proxies are counted through AddProxy and RemoveProxy,
 * and ValueChanged is raised only while the subscription is active.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Server
{
    /// <summary>
    /// A nonzero transactionId forces delivery in OnValueChanged even when the value itself did not
    /// change significantly.
    /// </summary>
    public delegate void SubValueChangedEventHandler(TagValue newValue, bool qualityChanged, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode);
    public class Subscription : ISubscription
    {
        private SubscriptionQuality _quality = SubscriptionQuality.Subscribed;
        /// <summary>
        /// Number of proxies currently hooked; TagBaseElement.Unsubscribe drops the subscription
        /// when this returns to zero.
        /// </summary>
        private int _subscribedCount;
        protected ITag _tag;
        protected ITagElement _element;
        protected TagValue _value;
        private bool _isLightweight;
        private SubscriptionState _state;
        private bool _active;
        /// <summary>
        /// Unscaled value and quality of the last stored update, used by the significance tests,
        /// while _value holds the scaled form handed to listeners.
        /// </summary>
        protected IPSIValue _rawValue;
        protected Quality _rawValueQuality;
        private ScalingMode _scaleMode;
        private bool _roundToFormat;
        private uint _pollRate;
        /// <summary>
        /// True while a delayed delivery is scheduled; any delivery clears it, which turns the
        /// scheduled task into a no-op.
        /// </summary>
        private bool _updatePending;

        /// <summary>
        /// Attribute settings are read before the first UpdateValue because scaling depends on
        /// _scaleMode and _roundToFormat.
        /// </summary>
        public Subscription(ITag tag, ITagElement element, IList<PSIAttribute> attr, bool active)
        {
            _tag = tag;
            _element = element;
            _active = active;

            _scaleMode = PSIAttribute.GetScalingMode(attr);
            _roundToFormat = PSIAttribute.GetRoundToFormat(attr);
            _pollRate = PSIAttribute.GetPollRate(attr);

            _isLightweight = PSIAttribute.GetLightSubscriptionMode(attr);

            // When a subclass forbids the initial update, the element's value is kept but stored
            // with BadWaitingForInitialData quality and the current UTC time as a file-time
            // timestamp.
            if (AllowedToSendInitialValueUpdate())
            {
                UpdateValue(element.Value);
            }
            else
            {
                UpdateValue(new TagValue(element.Value.Value, Torleren.Platform.PSI.Quality.BadWaitingForInitialData, (Timestamp)DateTime.UtcNow.ToFileTime()));
            }
        }

        public TagValue Value
        {
            get { return _value; }
        }

        public int SubscribedCount
        {
            get { return _subscribedCount; }
        }

        public ScalingMode ScaleMode
        {
            get { return _scaleMode; }
        }

        public bool RoundToFormat
        {
            get { return _roundToFormat; }
        }

        /// <summary>
        /// Deadband passed to DifferenceCompare for elements with a scaler; zero here, subclasses
        /// may supply another.
        /// </summary>
        public virtual double RangeDeadband
        {
            get { return 0; }
        }

        public uint PollRate
        {
            get { return _pollRate; }
        }

        /// <summary>
        /// Decision order: lightweight-state writes only store the value; Internal,
        /// WriteUpdateImmediately and WriteUpdateLocalAndPersist store and fire at once; then a
        /// quality difference fires with qualityChanged true; then a significant value change
        /// fires, waits or schedules; and an insignificant change is stored and fired only when a
        /// transaction id is present. In the remaining case nothing is stored, so _rawValue stays
        /// at the last stored value and small drifts add up against it until they cross the
        /// significance test.
        /// </summary>
        public virtual void OnValueChanged(Subscription subscription, ITagElement element, TagValue oldValue, TagValue newValue, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            bool qualityChanged = false;

            // Stores the state without notifying any listener.
            if (valueUpdateMode == ValueUpdateMode.WriteLightweightSubscriptionState)
            {
                UpdateValue(newValue);
                return;
            }

            // Basically any write that explicitly tells us to update immediately - do so
            switch(valueUpdateMode)
            {
                case ValueUpdateMode.Internal:
                case ValueUpdateMode.WriteUpdateImmediately:
                case ValueUpdateMode.WriteUpdateLocalAndPersist:

                    UpdateValue(newValue);
                    FireValueUpdate(qualityChanged, transactionId, serverClientUpdateMode);
                    return;
                default:
                    break;
            }

            if (QualityChangeSignificant(newValue.Quality))
            {
                // If the quality has changed then we consider this as always significant?
                // Ideally the code wants to said ValidityBit but this is Transient on the underlying provider
                qualityChanged = true;
                UpdateValue(newValue);
                FireValueUpdate(qualityChanged, transactionId, serverClientUpdateMode);
            }
            else if (ValueChangeSignificant(newValue.Value))
            {
                // If value has changed significantly then we will attempt to update it - but if we pushed an update to a client
                // waiting for a response we will store the value and wait - when the client responds we will queue up an update
                // If the client response doesn't come with a few moments we will likely send an update response wink wink
                // The reasoning behind this is that if a client gets inundated with client update messages it might now catch up
                // so we will optimise the updates and only update once in a while - timeout situation 

                if (_updatePending)
                {
                    // A delivery is already scheduled: store the newer value so the scheduled task
                    // sends it, and fire now only if a transaction id has to be answered.
                    UpdateValue(newValue);

                    if (transactionId != 0)
                    {
                        // A client has responded and we can now send a new value
                        FireValueUpdate(qualityChanged, transactionId, serverClientUpdateMode);
                    }
                }
                else if (TimestampChangeSignificant(newValue.Timestamp))
                {
                    // More than half a poll period has passed since the stored value's timestamp,
                    // so fire immediately.
                    UpdateValue(newValue);
                    FireValueUpdate(qualityChanged, transactionId, serverClientUpdateMode);
                }
                else
                {
                    // Recent change with no pending delivery: store it, then either fire now or
                    // schedule one delivery.
                    UpdateValue(newValue);
                    DelayedEnqueueManager manager = ((Tag)_tag).DataSource.DelayedEnqueueManager;

                    // With a transaction id to answer, or no delayed-enqueue manager on the data
                    // source, delivery cannot wait.
                    if (transactionId != 0 || manager == null)
                    {
                        FireValueUpdate(qualityChanged, transactionId, serverClientUpdateMode);
                    }
                    else
                    {
                        // Setting the flag before scheduling makes later changes in this window
                        // only update the stored value. The delay is half the poll rate with
                        // integer division, for example 500 for a poll rate of 1000 or 0 for a
                        // poll rate of 1.
                        _updatePending = true;

                        // Ask the manager to enqueue this task at half the poll rate
                        manager.EnqueueDelayed(
                            new Task(((Tag)_tag).DataSource.TaskQueue, (task) =>
                            {
                                // Does nothing if another delivery ran meanwhile and cleared the
                                // flag; otherwise it sends whatever _value holds at that moment,
                                // with the values captured here, which are always qualityChanged
                                // false and transactionId 0.
                                if (_updatePending)
                                {
                                    FireValueUpdate(qualityChanged, transactionId, serverClientUpdateMode);
                                }
                            }
                            ),
                            (int)_pollRate / 2);
                    }
                }
            }
            else if (transactionId != 0)
            {
                //  We may not have updated the Value, but this subscription may still requires
                //  a transid update for a particular write transaction.
                UpdateValue(newValue);
                FireValueUpdate(qualityChanged, transactionId, serverClientUpdateMode);
            }
        }

        /// <summary>
        /// Each proxy is expected to be added once and removed once, since the count decides when
        /// TagBaseElement discards the subscription.
        /// </summary>
        public void AddProxy(SubscriptionProxy subProxy)
        {
            _subscribedCount++;
            subProxy.HookSub(this);
        }

        public void RemoveProxy(SubscriptionProxy subProxy)
        {
            subProxy.UnhookSub();
            _subscribedCount--;
        }

        /// <summary>
        /// Two subscribe requests share one Subscription only when scaling mode, rounding, poll
        /// rate and lightweight mode all match; any difference leads to a separate subscription
        /// with its own stored value.
        /// </summary>
        public virtual bool AttributesMatch(IList<PSIAttribute> attributes)
        {
            if (_scaleMode != PSIAttribute.GetScalingMode(attributes))
                return false;

            if (_roundToFormat != PSIAttribute.GetRoundToFormat(attributes))
                return false;

            if (_pollRate != PSIAttribute.GetPollRate(attributes))
                return false;

            if (_isLightweight != PSIAttribute.GetLightSubscriptionMode(attributes))
                return false;

            return true;
        }

        #region ISubscription Members

        public ITag Tag
        {
            get { return _tag; }
        }

        public ITagElement TagElement
        {
            get { return _element; }
        }

        public SubscriptionState State
        {
            get { return _state; }
        }

        public SubscriptionQuality Quality
        {
            get { return _quality; }
        }

        public bool IsLightweight
        {
            get { return _isLightweight; }
        }

        /// <summary>
        /// Activation only governs whether FireValueUpdate raises ValueChanged; the stored value
        /// keeps tracking changes while inactive.
        /// </summary>
        public void Activate()
        {
            _state = SubscriptionState.Active;
            _active = true;
        }

        public void Deactivate()
        {
            _active = false;
            _state = SubscriptionState.Inactive;
        }

        public event SubValueChangedEventHandler ValueChanged;

        #endregion

        /// <summary>
        /// Records raw value and quality, scales non-null values when the element has a scaler,
        /// then merges timestamps with the previously stored value through
        /// TagValue.AlterNewTagValueTimestamps. Null values and elements without a scaler are
        /// stored unscaled, apart from that merge.
        /// </summary>
        protected void UpdateValue(TagValue newValue)
        {
            TagValue scaledTagValue = newValue;
            _rawValue = newValue.Value;
            _rawValueQuality = newValue.Quality;

            if (_element.ValueScaler != null)
            {
                if (newValue.Value != null)
                {
                    Quality newQ = newValue.Quality;
                    IPSIValue scaledValue = null;

                    _element.ValueScaler.ConvertValueFromRawToScaled(newValue.Value, out scaledValue, _scaleMode, _roundToFormat);

                    scaledTagValue = new TagValue(scaledValue, newQ, newValue.Timestamp, newValue.QualityTimestamp, newValue.ValueTimestamp);
                }
            }

            _value = TagValue.AlterNewTagValueTimestamps(_value, scaledTagValue);
        }

        /// <summary>
        /// With no previous raw value, any non-null new value counts as a change and null to null
        /// does not; elements with a scaler compare through DifferenceCompare and RangeDeadband,
        /// others through Equals.
        /// </summary>
        protected virtual bool ValueChangeSignificant(IPSIValue newValue)
        {
            if (_rawValue == null)
            {
                return (newValue != null);
            }

            if (_element.ValueScaler != null)
            {
                return (_rawValue.DifferenceCompare(newValue, RangeDeadband));
            }

            return !_rawValue.Equals(newValue);
        }

        /// <summary>
        /// Compares with the timestamp of the last stored value, not the last one sent. Example:
        /// PollRate 1000 gives a threshold of 1000 * 10000 / 2 = 5,000,000 timestamp units, half a
        /// second when timestamps are file-time ticks as in the constructor.
        /// </summary>
        protected virtual bool TimestampChangeSignificant(Timestamp newTimestamp)
        {
            return ((long)newTimestamp - (long)_value.Timestamp) > ((PollRate * 10000) / 2);
        }

        /// <summary>
        /// Compares with the raw quality of the last stored update, so any difference counts.
        /// </summary>
        protected virtual bool QualityChangeSignificant(Quality newQuality)
        {
            return !_rawValueQuality.Equals(newQuality);
        }

        /// <summary>
        /// Subclasses return false to make the first stored value carry BadWaitingForInitialData
        /// quality.
        /// </summary>
        protected virtual bool AllowedToSendInitialValueUpdate()
        {
            return true;
        }

        /// <summary>
        /// Clears the pending flag first, even when inactive or without listeners, so a scheduled
        /// delayed delivery then does nothing.
        /// </summary>
        private void FireValueUpdate(bool qualityChanged, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            _updatePending = false;

            if (_active && ValueChanged != null)
                ValueChanged(_value, qualityChanged, transactionId, serverClientUpdateMode);
        }
    }
}
