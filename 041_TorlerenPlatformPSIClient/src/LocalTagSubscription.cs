/*
 * Subscription whose value comes from a LocalTag and which passes no task queue to its base. The
 * constructor seeds the value from the tag's current value. LocalValueUpdate takes each new value,
 * converts it to the subscription's ScalingMode, merges partial array updates into the current
 * value, checks range limits, and stores the result with a quality derived from those limits.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Client
{
    ///<summary>
    ///Concrete class for local subscriptions.
    ///</summary>
    public class LocalTagSubscription : SubscriptionProxy
    {
        private LocalTag _tag;

        public LocalTagSubscription(LocalTag localTag, TagReference tagReference, string tagElementName, IList<PSIAttribute> attributes)
            : base(null, tagReference, tagElementName, attributes)
        {
            _tag = localTag;

            // An element the tag does not support gets a BadInvalidArgument value with no data,
            // and no initial update is attempted.
            if (!localTag.IsElementSupported(tagElementName, false))
            {
                SetValue(new TagValue(null, Quality.BadInvalidArgument));
                return;
            }

            // Seeds the value from the tag's current value, treated as a full Engineering-mode
            // update, so a Percent subscription receives it converted.
            LocalValueUpdate(localTag.Value.Value, localTag.Value.Timestamp, ScalingMode.Engineering, null, true);
        }

        public void LocalValueUpdate(IPSIValue value, Timestamp timestamp, ScalingMode scalingMode, int[] indices, bool updateEntireValue)
        {
            // Updates for an unsupported element are ignored, leaving the stored value and quality
            // unchanged.
            if (this._tag.IsElementSupported(TagElemRef.TagElementName, false))
            {
                IPSIValue val = value;

                // Perform scaling to produce the final value for the Tag
                QualityLimit limitStatus = QualityLimit.OK;

                if (_tag.DataType.IsScalable)
                {
                    // Conversion runs only when the incoming mode differs from this
                    // subscription's. A Percent subscription receiving an Engineering value
                    // converts it to percent; any other mismatch converts percent to engineering.
                    // The out argument overwrites value.
                    if (this.ScalingMode != scalingMode)
                    {
                        if (this.ScalingMode == ScalingMode.Percent)
                        {
                            _tag.ConvertValueFromEngToPercent(out value, value); // Convert to percent value
                        }
                        else
                        {
                            _tag.ConvertValueFromPercentToEng(out value, value); // Convert to Eng value
                        }
                    }
                    else
                    {
                        // With matching modes the value is only coerced to the tag's type at the
                        // default scaling precision.
                        TypeInformation ti = _tag.DataType.TypeInformation;
                        value = TagValueScaling.ConvertPSIValueToType(value, ti, TagValueScaling.DEFAULT_SCALING_PRECISION, false); // Convert to the correct precision
                    }

                    if (updateEntireValue)
                    {
                        val = value;
                    }
                    else
                    {
                        // For a partial update, the converted element values are merged into this
                        // subscription's current value at the given indices.
                        val = this._tag.ConvertValueToLocal(this.Value.Value, value, indices);
                    }

                    // Now that have the final local value, check for limits
                    if (this.ScalingMode == ScalingMode.Percent)
                    {
                        limitStatus = TagValueScaling.GetPSIValueQualityLimit(val, TagValueScaling.DEFAULT_PERCENT_LOW, TagValueScaling.DEFAULT_PERCENT_HIGH);
                    }
                    else
                    {
                        limitStatus = TagValueScaling.GetPSIValueQualityLimit(val, _tag.RangeLow, _tag.RangeHigh);
                    }
                }
                else
                {
                /* if it is not scalable and an array partial value */
                    if (!updateEntireValue)
                    {
                        // Non-scalable values skip conversion and limit checks. Only partial array
                        // updates are merged; a full update stores the incoming value as given.
                        val = this._tag.ConvertValueToLocal(this.Value.Value, value, indices);
                    }
                }

                // Quality starts Good and carries the limit result. Any limit other than OK, which
                // only scalable tags can produce, lowers it to Uncertain with substatus 5. The
                // caller's timestamp is kept.
                Quality quality = new Quality(QualityGeneral.Good, 0, limitStatus);

                if (quality.LimitStatus != QualityLimit.OK)
                {
                    quality.GeneralStatus = QualityGeneral.Uncertain;
                    quality.Substatus = 5;
                }

                SetValue(new TagValue(val, quality, timestamp));
            }
        }

        #region ITag Members

        public override ITag Tag
        {
            get { return this._tag; }
        }

        #endregion ITag Members

    }
}
