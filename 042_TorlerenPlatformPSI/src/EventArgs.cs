using System;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// A datasource went on- or off-line, or changed its priority.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(bool online, short priority)
        {
            Online = online;
            Priority = priority;
        }

        public bool Online { get; private set; }

        public short Priority { get; private set; }
    }

    /// <summary>
    /// A property of a tag changed.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(PropertyId propertyId)
        {
            PropertyId = propertyId;
        }

        public PropertyId PropertyId { get; private set; }
    }

    /// <summary>
    /// The value of a subscribed tag changed.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(TagValue value)
        {
            Value = value;
        }

        public TagValue Value { get; private set; }
    }

    /// <summary>
    /// The quality of a subscription changed.
    /// </summary>
    public class SubscriptionQualityChangedEventArgs : EventArgs
    {
        public SubscriptionQualityChangedEventArgs(SubscriptionQuality quality)
        {
            Quality = quality;
        }

        public SubscriptionQuality Quality { get; private set; }
    }
}
