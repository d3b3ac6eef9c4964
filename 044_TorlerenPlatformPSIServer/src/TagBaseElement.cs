/*
 * Base for tag elements that owns the list of Subscription objects on the element and the path a
 * value change takes. SetValue adjusts timestamps, stores the value through the abstract Value
 * property, and FireValueChanged passes the change to every subscription, then marks the element
 * dirty for replication where required and notifies its tag. Subscribe and Unsubscribe share one
 * Subscription among proxies with matching attributes and drop it when its last proxy leaves.
 * SetValueOnWrite first merges a client write into the current value with CreateCombinedValue.
 */
using System;
using System.Collections.Generic;

namespace Torleren.Platform.PSI.Server
{
    public abstract class TagBaseElement : ITagElement
    {
        /// <summary>
        /// Each entry is shared by all proxies whose attributes it matched at subscribe time.
        /// </summary>
        private List<Subscription> _subscriptions = new List<Subscription>();
        private String _name;
        private TypeDescriptor _datatype;
        private IValueScaler _valueScaler;
        private bool _readOnly;
        private bool _persist;
        private bool _replicateToPeers;
        /// <summary>
        /// Tag given at construction; FireValueChanged notifies this field even where a subclass
        /// overrides the Tag property.
        /// </summary>
        protected readonly Tag _tag;

        /// <summary>
        /// Storage is left to subclasses; TagElementProxy's setter discards assignments.
        /// </summary>
        public abstract TagValue Value { get; internal set; }

        public TagBaseElement(string name, TypeDescriptor datatype, IValueScaler valueScaler, Tag tag, bool readOnly, bool persist, bool replicateToPeers)
        {
            _name = name;
            _datatype = datatype;
            _valueScaler = valueScaler;
            _readOnly = readOnly;
            _persist = persist;
            _replicateToPeers = replicateToPeers;
            _tag = tag;
            IsDirtyForReplication = false;
        }

        public virtual string Name
        {
            get { return _name; }
        }
        public virtual TypeDescriptor DataType
        {
            get { return _datatype; }
        }
        public virtual IValueScaler ValueScaler
        {
            get { return _valueScaler; }
        }
        public bool ReadOnly
        {
            get { return _readOnly; }
        }
        public bool Persist
        {
            get { return _persist; }
        }
        public bool ReplicateToPeers
        {
            get { return _replicateToPeers; }
        }

        public virtual Tag Tag
        {
            get { return _tag; }
        }

        public bool IsDirtyForReplication { get; set; }

        /// <summary>
        /// Except for updates arriving from a peer, timestamps are merged with the current value
        /// before storing, so peer values keep their timestamps as received. The old value is
        /// captured before assignment so listeners get both.
        /// </summary>
        public virtual void SetValue(TagValue value, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            if (valueUpdateMode != ValueUpdateMode.Peer)
            {
                value = TagValue.AlterNewTagValueTimestamps(Value, value);
            }
            TagValue oldValue = Value;
            Value = value;
            FireValueChanged(oldValue, value, valueUpdateMode, transactionId, serverClientUpdateMode);
        }

        /// <summary>
        /// Writes carry transaction id 0 and the Invalid server-client mode, so subscriptions
        /// handle them by valueUpdateMode alone.
        /// </summary>
        public void SetValueOnWrite(TagValue value, ValueUpdateMode valueUpdateMode, int[] indices)
        {
            TagValue newValue = CreateCombinedValue(value, indices);
            SetValue(newValue, valueUpdateMode, 0, ValueUpdateModeServerClient.Invalid);
        }

        /// <summary>
        /// Reuses the first subscription whose attributes match, or has the tag create a new one;
        /// subAdded is non-null only in the second case, so callers can tell when a new
        /// subscription came into existence. Either way the proxy is counted and hooked to it.
        /// </summary>
        public void Subscribe(SubscriptionProxy subProxy, IList<PSIAttribute> attributes, bool active, out ISubscription subAdded)
        {
            Subscription sub = null;
            foreach (Subscription s in _subscriptions)
            {
                if (s.AttributesMatch(attributes))
                {
                    sub = s;
                    break;
                }
            }

            if (sub == null)
            {
                sub = _tag.CreateSubscription(attributes, this, active);
                _subscriptions.Add(sub);
                subAdded = sub;
            }
            else
            {
                subAdded = null;
            }

            sub.AddProxy(subProxy);
        }

        public void Unsubscribe(SubscriptionProxy subProxy, out ISubscription subRemoved)
        {
            // If the proxy reports no subscription nothing changes and subRemoved is null.
            Subscription sub = (Subscription)subProxy.Subscription;
            if (sub != null)
            {
                sub.RemoveProxy(subProxy);
                // Only the last proxy leaving removes the subscription and reports it in
                // subRemoved.
                if (sub.SubscribedCount == 0)
                {
                    _subscriptions.Remove(sub);
                    subRemoved = sub;
                    return;
                }
            }

            subRemoved = null;
        }

        internal int NumSubscriptions
        {
            get { return _subscriptions.Count; }
        }

        public bool HasSubscription()
        {
            return _subscriptions.Count > 0;
        }

        /// <summary>
        /// Copies type, value and scaler into another element; its name, flags, tag and
        /// subscriptions stay as they were. The value goes through the target's setter, so a
        /// TagElementProxy target keeps forwarding to its referenced element.
        /// </summary>
        public void CopyTo(TagBaseElement tagElement)
        {
            tagElement._datatype = _datatype;
            tagElement.Value = Value;
            tagElement._valueScaler = _valueScaler;
        }

        /// <summary>
        /// Subscriptions are notified first, by index. Lightweight-state writes stop there; other
        /// changes continue only when the element has a tag. Replication dirtiness is set only on
        /// replicating elements and not for Peer or WriteUpdateLocalAndPersist updates, so values
        /// received from peers are not marked for sending again.
        /// </summary>
        protected void FireValueChanged(TagValue oldValue, TagValue newValue, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            for (int i = 0; i < _subscriptions.Count; i++)
            {
                _subscriptions[i].OnValueChanged(_subscriptions[i], this, oldValue, newValue, valueUpdateMode, transactionId, serverClientUpdateMode);
            }

            if (valueUpdateMode != ValueUpdateMode.WriteLightweightSubscriptionState && _tag != null)
            {
                if (ReplicateToPeers &&
                    valueUpdateMode != ValueUpdateMode.Peer &&
                    valueUpdateMode != ValueUpdateMode.WriteUpdateLocalAndPersist)
                {
                    IsDirtyForReplication = true;
                }
                _tag.NotifyDataSourceOnValueChanged(this, oldValue, newValue, valueUpdateMode);
            }
        }

        /// <summary>
        /// Works out the value a write actually stores, from the written value and the optional
        /// indices.
        /// </summary>
        protected TagValue CreateCombinedValue(TagValue value, int[] indices)
        {
            TagValue newValue = value;

            // Scalar types accept no indices or exactly {0}; {0} is treated as a whole-value
            // write, while {1} or {0,0} throw InvalidOperationException.
            if (!DataType.IsArray)
            {
                // non-array means single element - only set first element to first value 
                if (indices != null)
                {
                    if ((indices.Length > 1) ||
                        (indices[0] != 0))
                    {
                        throw new InvalidOperationException("Bad array index for non-array type");
                    }
                }
                indices = null;
            }

            // Array write with indices: IPSIValue.CreatePSIValueArray builds the new array from
            // the current array, the indices and the written value, keeping the written quality
            // and timestamps. With no current array the current Value is returned as it stands.
            if (indices != null)
            {
                TagValue curValue = Value;
                IPSIValue newIPSIValue;

                if (curValue.Value == null)
                {
                    // Use the current attribute as the value to copy from
                    newValue = Value;
                }
                else
                {
                    newIPSIValue = IPSIValue.CreatePSIValueArray(Value.Value, indices, value.Value);
                    newValue = new TagValue(newIPSIValue, value.Quality, value.Timestamp, value.QualityTimestamp, value.ValueTimestamp);
                }
            }
            else
            {
                // Supports direct setting of items within structures
                // although this item might be denoted as main element (i.e a tag Param1 is a structure of with
                // the same underlying data type; however the client might only be setting Param1 sub element voltage[0].front
                // then because it is the main element the parser treats this setting as normal value write and then it
                // pretends it is not an array and the underlying layers log an error like Value for element 'Param1' with datatype 'Param1'
                // cannot be set as an array element.

                IPSIValue newIPSIValue;

                // Whole-value write: when the written value's type differs from the element's
                // declared value type it is converted with IPSIValue.CreatePSIValue; a matching
                // type is stored as given.
                if (DataType.ValueType != value.Value.TypeInformation)
                {
                    newIPSIValue = IPSIValue.CreatePSIValue(DataType.ValueType, value.Value);
                    newValue = new TagValue(newIPSIValue, value.Quality, value.Timestamp, value.QualityTimestamp, value.ValueTimestamp);
                }
            }

            return newValue;
        }
    }
}
