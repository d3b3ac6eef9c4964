/*
 * Receives raw tag values through UpdateSubValue and scales them when the tag's type is scalable.
 * It decides by update mode, quality change and deadband whether to forward them. Forwarding goes
 * to a snapshot of the proxies taken outside the lock; each proxy passes events on only while it
 * is active. The lock on the proxies list also guards value, lastRaw and deleted. Removing the
 * last proxy marks the subscription deleted and calls tag.Unsubscribe. Equals compares tag and
 * attributes, so subscribers with equal attributes can share one instance.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.PSI;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// The one subscription that a tag keeps for all subscribers passing equal attributes. Each
    /// subscriber gets a proxy of its own (<see cref="AddSubscriptionProxy"/>); the subscription
    /// goes from the tag once the last proxy unsubscribes. A new raw value is sent to the active
    /// proxies, in the scaling mode of the attributes, when it moves beyond the deadband from the
    /// last value sent or its quality changes.
    /// </summary>
    public class Subscription : ISubscriptionAccessor
    {
        private readonly IList<PSIAttribute> attributes;
        private readonly Tag tag;
        private readonly double deadband;
        /// <summary>
        /// Engineering units unless a scaling-mode attribute overrides it.
        /// </summary>
        private readonly ScalingMode mode = ScalingMode.PSI_SCALING_USE_ENG_UNITS;
        /// <summary>
        /// Set from the PSI_ATTR_VALUECONTEXT_RAW attribute and passed to ScaleValue.
        /// </summary>
        private readonly bool roundToFormat;
        private readonly List<SubscriptionProxy> proxies = new List<SubscriptionProxy>();
        /// <summary>
        /// The raw value the deadband is measured from: the last one sent or taken under NoUpdate,
        /// not the last received.
        /// </summary>
        private IPSIValue lastRaw;
        /// <summary>
        /// The latest scaled value read by proxies; it changes on every update, even when nothing
        /// is sent.
        /// </summary>
        private TagValue value;
        private SubscriptionQuality quality;
        private bool deleted;

        public Subscription(IList<PSIAttribute> attributes, Tag tag, double deadband, IPSIValue scaledValue, Quality valueQuality, SubscriptionQuality quality)
        {
            this.attributes = attributes;
            this.tag = tag;
            this.deadband = deadband;
            this.quality = quality;
            // If an attribute id repeats, the later attribute wins.
            foreach (PSIAttribute attribute in attributes)
            {
                if (attribute.Id == AttributeId.PSI_ATTR_SCALING_MODE)
                    mode = (ScalingMode)attribute.Value.ToByte(null);
                else if (attribute.Id == AttributeId.PSI_ATTR_VALUECONTEXT_RAW)
                    roundToFormat = attribute.Value.ToBoolean(null);
            }
            // The deadband baseline starts at the tag's last known value.
            TagValue current = tag.LastKnownValue;
            lastRaw = current.Value;
            // Without a scaled value the tag's current raw value is used; the quality comes from
            // the caller and the timestamp from the tag.
            value = new TagValue(scaledValue ?? current.Value, valueQuality, current.Timestamp);
        }

        public IList<PSIAttribute> Attributes
        {
            get { return attributes; }
        }

        public SubscriptionState State
        {
            get
            {
                lock (proxies)
                {
                    // Once the last proxy is removed, the state stays Deleted whatever proxies
                    // report.
                    if (deleted)
                        return SubscriptionState.Deleted;
                    return proxies.Exists(p => p.Active) ? SubscriptionState.Active : SubscriptionState.Inactive;
                }
            }
        }

        public SubscriptionQuality Quality
        {
            get { return quality; }
        }

        public Tag Tag
        {
            get { return tag; }
        }

        internal TagValue Value
        {
            get { lock (proxies) return value; }
        }

        public void UpdateSubQuality(SubscriptionQuality quality)
        {
            // An equal quality raises no event.
            if (this.quality.Equals(quality))
                return;
            this.quality = quality;
            // Proxies get the event from a snapshot outside the lock, so a handler may
            // unsubscribe.
            foreach (SubscriptionProxy proxy in Proxies())
                proxy.QualityChanged(quality);
        }

        /// <summary>
        /// Takes the tag's new raw value; whether the proxies hear of it follows the mode.
        /// </summary>
        public void UpdateSubValue(TagValue raw, SubscriptionUpdateMode updateMode)
        {
            TagValue scaled = raw;
            // Non-scalable types and null values pass through unscaled.
            if (tag.DataType.IsScalable && raw.Value != null)
            {
                IPSIValue scaledValue;
                Quality q = raw.Quality;
                // The limit status returned by ScaleValue goes with the scaled value.
                q.LimitStatus = tag.ScaleValue(out scaledValue, raw.Value, mode, roundToFormat);
                scaled = new TagValue(scaledValue, q, raw.Timestamp);
            }

            bool send;
            lock (proxies)
            {
                // Unconditional always sends and NoUpdate never does; Normal sends when quality
                // changes or the raw value leaves the deadband. With deadband 0.5 and a baseline
                // of 10.0, a raw 10.4 is not sent; a later 10.6 differs by 0.6 and is.
                send = updateMode == SubscriptionUpdateMode.Unconditional
                    || (updateMode == SubscriptionUpdateMode.Normal && (!scaled.Quality.Equals(value.Quality) || BeyondDeadband(raw.Value)));
                value = scaled;
                // NoUpdate moves the baseline without telling proxies; an unsent Normal update
                // leaves it, so small steps add up against the last value sent.
                if (send || updateMode == SubscriptionUpdateMode.NoUpdate)
                    lastRaw = raw.Value;
            }
            if (send)
            {
                foreach (SubscriptionProxy proxy in Proxies())
                    proxy.ValueChanged(scaled);
            }
        }

        /// <summary>
        /// A numeric scalar moves beyond the deadband; any other value sends on any change.
        /// </summary>
        private bool BeyondDeadband(IPSIValue raw)
        {
            // Both null gives false; only one null gives true.
            if (lastRaw == null || raw == null)
                return lastRaw != raw;
            // Arrays and non-numeric types compare by Equals, so any difference sends.
            if (!raw.IsArray && !lastRaw.IsArray && IsNumeric(raw.TypeInformation) && IsNumeric(lastRaw.TypeInformation))
                return Math.Abs(raw.ToDouble(null) - lastRaw.ToDouble(null)) > deadband;
            return !raw.Equals(lastRaw);
        }

        private static bool IsNumeric(TypeCode type)
        {
            // This TypeCode range covers the integer and floating-point types and excludes
            // Boolean, Char and DateTime.
            return type >= TypeCode.SByte && type <= TypeCode.Decimal;
        }

        public ISubscription AddSubscriptionProxy()
        {
            // A new proxy is inactive until Activate is called.
            SubscriptionProxy proxy = new SubscriptionProxy(this);
            lock (proxies)
                proxies.Add(proxy);
            return proxy;
        }

        internal void RemoveSubscriptionProxy(SubscriptionProxy proxy)
        {
            lock (proxies)
            {
                // This returns for an unknown proxy, or while other proxies remain.
                if (!proxies.Remove(proxy) || proxies.Count > 0)
                    return;
                deleted = true;
            }
            // The tag is told outside the lock.
            tag.Unsubscribe(this);
        }

        private SubscriptionProxy[] Proxies()
        {
            lock (proxies)
                return proxies.ToArray();
        }

        /// <summary>
        /// Subscriptions are equal when they have equal attributes in the same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            Subscription other = obj as Subscription;
            if (other == null || other.tag != tag || other.attributes.Count != attributes.Count)
                return false;
            for (int i = 0; i < attributes.Count; i++)
            {
                // The static Equals treats two null values as equal.
                if (attributes[i].Id != other.attributes[i].Id || !Equals(attributes[i].Value, other.attributes[i].Value))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // The count alone keeps subscriptions that are equal under Equals in the same hash
            // bucket.
            return attributes.Count;
        }
    }

    /// <summary>
    /// One subscriber's handle on a shared <see cref="Subscription"/>: it hears of changes only
    /// while active.
    /// </summary>
    internal class SubscriptionProxy : ISubscription
    {
        private readonly Subscription subscription;
        private bool unsubscribed;

        internal SubscriptionProxy(Subscription subscription)
        {
            this.subscription = subscription;
        }

        internal bool Active { get; private set; }

        public ITag Tag
        {
            get { return subscription.Tag; }
        }

        public IList<PSIAttribute> Attributes
        {
            get { return subscription.Attributes; }
        }

        public SubscriptionState State
        {
            get
            {
                if (unsubscribed)
                    return SubscriptionState.Unsubscribed;
                return Active ? SubscriptionState.Active : SubscriptionState.Inactive;
            }
        }

        public SubscriptionQuality Quality
        {
            get { return subscription.Quality; }
        }

        public void ReadValue(ref TagValue valueHolder)
        {
            // This returns the shared latest value even while the proxy is inactive.
            valueHolder = subscription.Value;
        }

        public void Activate()
        {
            // Activating after Unsubscribe leaves the proxy inactive.
            Active = !unsubscribed;
        }

        public void Deactivate()
        {
            Active = false;
        }

        public void Unsubscribe()
        {
            if (unsubscribed)
                return;
            unsubscribed = true;
            Active = false;
            // Only the first Unsubscribe reaches the subscription.
            subscription.RemoveSubscriptionProxy(this);
        }

        public event EventHandler<ValueChangedEventArgs> OnValueChanged;

        public event EventHandler<SubscriptionQualityChangedEventArgs> OnSubscriptionQualityChanged;

        internal void ValueChanged(TagValue value)
        {
            EventHandler<ValueChangedEventArgs> handler = OnValueChanged;
            // Events arriving while inactive are dropped, not queued.
            if (Active && handler != null)
                handler(this, new ValueChangedEventArgs(value));
        }

        internal void QualityChanged(SubscriptionQuality quality)
        {
            EventHandler<SubscriptionQualityChangedEventArgs> handler = OnSubscriptionQualityChanged;
            if (Active && handler != null)
                handler(this, new SubscriptionQualityChangedEventArgs(quality));
        }
    }
}
