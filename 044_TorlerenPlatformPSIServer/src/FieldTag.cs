namespace Torleren.Platform.PSI.Server
{
    /// <summary>
    /// Base for tags whose values come from a field device; subclasses decide how a forced read or
    /// a next-poll refresh is carried out.
    /// </summary>
    public abstract class FieldTag : Tag
    {
        /// <summary>
        /// Force the tag values by accessing the underlying field/I-O device/TagMapper
        /// </summary>
        public abstract void ForceUpdateFromField();

        /// <summary>
        /// Unlike ForceUpdateFromField, this only marks the tag so the next poll refreshes it,
        /// rather than reading now.
        /// </summary>
        public abstract void ForceUpdateOnNextPoll();

        protected FieldTag(string name, TypeDescriptor tagType, IValueScaler valueScaler, DataSource dataSource)
            : base(name, dataSource, valueScaler)
        {
            // Both fields are set here, so ValueScaler returns the scaler given to this
            // constructor.
            _datatype = tagType;
            _valueScaler = valueScaler;
        }

        public override IValueScaler ValueScaler
        {
            get { return _valueScaler; }
        }

        /// <summary>
        /// Updates value/quality if we have subscription to it
        /// </summary>
        public void UpdateValues()
        {
            // A read is skipped unless at least one of the three elements has a subscriber, so
            // unsubscribed tags cost no field access.
            if (FieldTagElement.HasSubscription()||
                DefaultTagElement.HasSubscription()||
                ValidTagElement.HasSubscription())
                ForceUpdateFromField();
        }

        /// <summary>
        /// Updates value/quality if we have subscription to it
        /// </summary>
        public void ForceUpdate()
        {
            // Same subscription gate as UpdateValues, but this only schedules a refresh on the
            // next poll.
            if (FieldTagElement.HasSubscription()||
                DefaultTagElement.HasSubscription()||
                ValidTagElement.HasSubscription())
                ForceUpdateOnNextPoll();
        }
    }
}
