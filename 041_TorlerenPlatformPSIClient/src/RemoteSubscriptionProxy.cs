using System;
using System.Collections.Generic;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Client
{
    ///<summary>
    ///Concrete class for subscriptions.
    ///</summary>
    public class RemoteSubscriptionProxy : SubscriptionProxy
    {
        /// <summary>
        /// Writes sent but not yet confirmed; only counted when local write is enabled.
        /// </summary>
        private RemoteSubscription _subscription;
        private uint _pendingWritesCount;
        /// <summary>
        /// Ensures the warning about too many pending writes is logged at most once per proxy.
        /// </summary>
        private bool _pendingWritesCount_checked;
        private RemoteTagProxy _tag;
        private bool _localWrite;
        /// <summary>
        /// Value to restore if pending writes fail. During writes it also holds the latest remote
        /// value, so the rollback shows current server data.
        /// </summary>
        TagValue _cachedValue = BaseSubscription.INITIAL_TAG_VALUE;

        ///<summary>
        ///Default Constructor.
        ///</summary>
        public RemoteSubscriptionProxy(ITaskQueue taskQueue, RemoteTagProxy tagProxy, TagReference tagReference, string tagElementName, IList<PSIAttribute> attributes) : base(taskQueue, tagReference, tagElementName, attributes)
        {
            _tag = tagProxy;
            _localWrite = PSIAttribute.GetLocalWrite(attributes);
        }

        #region ITag Members
        public override ITag Tag
        {
            get { return _tag; }
        }
        #endregion ITag Members

        /// <summary>
        /// Check if there are any writes in progress
        /// </summary>
        private bool LocalWriteInProgress
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Avoid boxing uint to object")]
            get
            { return _pendingWritesCount != 0; }
        }

        /// <summary>
        /// Gets the subscription.
        /// </summary>
        /// <value>The subscription.</value>
        internal RemoteSubscription Subscription
        {
            get
            {
                return _subscription;
            }
        }

        /// <summary>
        /// Handle local write
        /// </summary>
        internal TagWriteStatus LocalWrite(IPSIValue value, int[] indices, ScalingMode scalingMode, Timestamp timestamp, bool regionalFormat)
        {
            /* Validate indices of (Scalar or Array) */
            {
                /* Check for array boundaries */
                if (Value.Value != null)
                {
                    if (Value.Value.IsArray)
                    {
                        // Only the first index is checked against the array size. An array write
                        // without indices is out of range.
                        if ((indices == null) || (indices[0] >= Value.Value.ArraySize))
                        {
                            return new TagWriteStatus(OperationStatus.AddressOutOfRange);
                        }
                    }
                    else
                    {
                        if (indices != null)
                        {
                            // A scalar accepts no indices or exactly one index of 0.
                            if (indices.Length > 1 || indices[0] != 0)
                            {
                                return new TagWriteStatus(OperationStatus.AddressOutOfRange);
                            }
                        }
                    }
                }
            }

            /* If this write is not a local write or the scaling is not the same as current scaling */
            if (!_localWrite || this.ScalingMode != scalingMode)
            {
                return new TagWriteStatus(OperationStatus.Success);
            }
            else if (Value.Value == null)
            {
                // Not initialized with a real value yet
                return new TagWriteStatus(OperationStatus.Success);
            }

            // Create a temporary local PSIValue
            IPSIValue val = null;

            try
            {
                System.Globalization.CultureInfo culture = null;

                if (!regionalFormat)
                {
                    culture = System.Globalization.CultureInfo.InvariantCulture;
                }
                // Check for array value
                if (Value.Value.IsArray)
                {
                    IPSIValue arrayValue = IPSIValue.CreatePSIValueArray(Value.Value, indices, value, culture);
                    val = arrayValue;
                }
                else
                {
                    // Check that the proper data types are being provided
                    if (Value.Value.TypeInformation != value.TypeInformation)
                    {
                        IPSIValue convValue = IPSIValue.CreatePSIValue(Value.Value.TypeInformation, value, culture);
                        val = convValue;
                    }
                    else
                    {
                        val = value;
                    }
                }
            }
            catch (OverflowException)
            {
                // Send error response back
                return new TagWriteStatus(OperationStatus.ConversionError);
            }
            catch (FormatException)
            {
                return new TagWriteStatus(OperationStatus.TypeMismatch);
            }

            if (val == null)
            {
                return new TagWriteStatus(OperationStatus.InvalidValueType);
            }

            // More writes coming in...
            _pendingWritesCount++;

            // Keep old value for later
            if (_pendingWritesCount == 1)
            {
                _cachedValue = this.Value;
            }

            if (_pendingWritesCount > 1000 && !_pendingWritesCount_checked)
            {
                _pendingWritesCount_checked = true;
                Torleren.Platform.Logging.Logger.Write(string.Format("_pendingWritesCount > 1000, tag {0}", this._tag.Reference.TagName), 0, System.Diagnostics.TraceEventType.Error, "PSIClient");
            }

            // Update local subscription value with new value
            Quality quality = Quality.GoodGeneral;
            // Keeps the tag status of the previous quality while marking the optimistic value
            // Good.
            quality.TagStatus = Value.Quality.TagStatus;
            SetValue(new TagValue(val, quality, timestamp));

            // Write OK locally, OnLocalWriteCompleted will be called when update goes
            // around message loop
            return new TagWriteStatus(OperationStatus.Success);
        }

        /// <summary>
        /// Handle local write results coming back around message loop
        /// </summary>
        internal void OnLocalWriteCompleted(TagWriteStatus status, ScalingMode scalingMode)
        {
            // If not local write or scaling is different (i.e. can't have local write yet)
            if (!_localWrite || this.ScalingMode != scalingMode)
            {
                return;
            }

            // If we haven't done a local write, our history is just confusing us, so ignore it
            if (!LocalWriteInProgress)
            {
                return;
            }
            // This can occur if the tag is not resolved yet
            if (Value.Value == null)
            {
                return;
            }

            if (_pendingWritesCount > 0)
            {
                _pendingWritesCount--;
            }

            if (status.GeneralStatus != OperationStatus.Success)
            {
                // Cant have multiple local writes going on at one time.
                if (_pendingWritesCount == 0)
                {
                    SetValue(_cachedValue);
                }
            }
        }

        #region ISubscriptionProduer Members

        /// <summary>
        /// Attaches to the shared subscription and pushes its current value at once if it differs
        /// from this proxy's value.
        /// </summary>
        internal void HookSubscription(RemoteSubscription subscription)
        {
            if (subscription == null)
            {
                throw new ArgumentNullException("subscription");
            }

            _subscription = subscription;
            _subscription.ValueChanged += this.OnValueChanged;
            if (Value != _subscription.Value)
            {
                OnValueChanged(subscription);
            }
        }

        internal void UnHookSubscription()
        {
            if (_subscription != null)
            {
                _subscription.ValueChanged -= this.OnValueChanged;
                _subscription = null;
            }
        }

        /// <summary>
        /// Values are captured now and applied on this proxy's task queue, so SetValue runs on the
        /// proxy's queue, not on the notifying thread.
        /// </summary>
        override protected void OnValueChanged(ISubscription subscription)
        {
            // SetValue reports this proxy's own change: that goes to its listeners, not back here.
            if (subscription == this)
            {
                base.OnValueChanged(this);
                return;
            }
            TagValue tagValue = subscription.Value;

            Task task = new Task(TaskQueue, delegate(Task t)
            {
                this.HandleValueChangedEvent(tagValue);
            });

            task.Enqueue();
        }

        /// <summary>
        /// The first real value is always applied. While local writes are pending, remote updates
        /// are only cached, so they neither overwrite the optimistic value nor get lost on
        /// rollback.
        /// </summary>
        protected void HandleValueChangedEvent(TagValue value)
        {
            if (Value.Value == null)
            {
                SetValue(value);
                return;
            }

            if (_localWrite && LocalWriteInProgress)
            {
                _cachedValue = value;
                return;
            }

            SetValue(value);
        }

        #endregion
    }
}
