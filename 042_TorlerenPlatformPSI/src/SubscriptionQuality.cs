using System;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// The state of a subscription: a general state and a substatus that depends on it (see
    /// SubscriptionQualitySubstatusSubscribing and SubscriptionQualitySubstatusError). On the
    /// wire both travel as one 16-bit value, the general state in the high byte.
    /// </summary>
    [Serializable]
    public struct SubscriptionQuality : IEquatable<SubscriptionQuality>
    {
        public static readonly SubscriptionQuality Subscribing = new SubscriptionQuality(SubscriptionQualityGeneral.Subscribing, 0);

        public static readonly SubscriptionQuality Subscribed = new SubscriptionQuality(SubscriptionQualityGeneral.Subscribed, 0);

        private readonly SubscriptionQualityGeneral _general;
        private readonly byte _substatus;

        public SubscriptionQuality(SubscriptionQualityGeneral general, byte substatus)
        {
            _general = general;
            _substatus = substatus;
        }

        public SubscriptionQuality(ushort combined)
            : this((SubscriptionQualityGeneral)(combined >> 8), (byte)combined)
        {
        }

        public SubscriptionQualityGeneral General
        {
            get { return _general; }
        }

        public byte Substatus
        {
            get { return _substatus; }
        }

        public ushort Combined
        {
            get { return (ushort)(((int)_general << 8) | _substatus); }
        }

        public bool Equals(SubscriptionQuality other)
        {
            return Combined == other.Combined;
        }

        public override bool Equals(object obj)
        {
            return obj is SubscriptionQuality && Equals((SubscriptionQuality)obj);
        }

        public override int GetHashCode()
        {
            return Combined;
        }

        public override string ToString()
        {
            return _general + ":" + _substatus;
        }
    }
}
