using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;
using Torleren.Platform.PSI.Messages.V1;
using System.Collections;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// The LocalTag encapsulates a local, modelled tag construct
    /// </summary>
    public class LocalTag : BaseTag
    {
        /// <summary>
        /// Holds the engineering value. Percent values are derived from it on read and are never
        /// stored.
        /// </summary>
        private TagValue _value;
        private double _rangeLow;
        private double _rangeHigh;
        private IList<TagProperty> _properties;

        /// <summary>
        /// These placeholders hold until the constructor computes the factor and offset from the
        /// scaling range.
        /// </summary>
        private double _percentScalingFactor = TagValueScaling.DEFAULT_SCALING_FACTOR;
        private double _percentScalingOffset = TagValueScaling.DEFAULT_SCALING_OFFSET;

        private IList<LocalTagSubscription> _subscriptions = new List<LocalTagSubscription>();

        /// <summary>
        /// The properties list is enumerated and may have defaults appended. It must therefore be
        /// non-null and writable, and the caller's list is changed.
        /// </summary>
        public LocalTag(TagReference reference, TypeDescriptor type, IList<TagProperty> properties)
            : base(reference)
        {
            bool scalingSpecified = false;
            bool rangeSpecified = false;
            double scalingLow = 0.0;
            double scalingHigh = 0.0;

            _type = type;
            _properties = properties;

            // populate scaling/range properties with specified values from properties list
            foreach (TagProperty property in properties)
            {
                // Either bound alone counts as specified, and the other stays 0.0. For example,
                // giving only PermanentRangeHigh = 100 yields a range of 0..100.
                if (property.Id == PropertyId.PermanentRangeHigh)
                {
                    rangeSpecified = true;
                    _rangeHigh = property.Value.ToDouble(null);
                }
                else if (property.Id == PropertyId.PermanentRangeLow)
                {
                    rangeSpecified = true;
                    _rangeLow = property.Value.ToDouble(null);
                }
                else if (property.Id == PropertyId.SCALHigh)
                {
                    scalingHigh = property.Value.ToDouble(null);
                    scalingSpecified = true;
                }
                else if (property.Id == PropertyId.SCALLow)
                {
                    scalingSpecified = true;
                    scalingLow = property.Value.ToDouble(null);
                }
            }

            // for tags with defaulted range and scaling properties, generate the appropriate properties, setting range to min/max value
            if (!rangeSpecified)
            {
                // Range and engineering-range properties are both generated only when no range
                // bound was given.
                _rangeLow = _type.MinValue;
                _rangeHigh = _type.MaxValue;
                _properties.Add(new TagProperty(PropertyId.PermanentRangeLow, new PSIValue<double>(_rangeLow)));
                _properties.Add(new TagProperty(PropertyId.PermanentRangeHigh, new PSIValue<double>(_rangeHigh)));
                _properties.Add(new TagProperty(PropertyId.EngRangeLow, new PSIValue<double>(_rangeLow)));
                _properties.Add(new TagProperty(PropertyId.EngRangeHigh, new PSIValue<double>(_rangeHigh)));
            }
            if (!scalingSpecified)
            {
                // Scaling defaults to the range, so the range ends map to DEFAULT_PERCENT_LOW and
                // DEFAULT_PERCENT_HIGH. For example, a range of 0..200 on a 0..100 percent span
                // puts 50 at 25 percent.
                scalingLow = _rangeLow;
                scalingHigh = _rangeHigh;
                _properties.Add(new TagProperty(PropertyId.SCALLow, new PSIValue<double>(scalingLow)));
                _properties.Add(new TagProperty(PropertyId.SCALHigh, new PSIValue<double>(scalingHigh)));
            }
            
            // calculate scaling factor and offset ...
            TagValueScaling.CalcScalingFactor(out _percentScalingFactor, out _percentScalingOffset,
                scalingLow, scalingHigh, TagValueScaling.DEFAULT_PERCENT_LOW, TagValueScaling.DEFAULT_PERCENT_HIGH);

            // set the default value for the tag
            _value = new TagValue(TagValueScaling.DefaultValue(_type, _rangeLow, _rangeHigh), Quality.GoodGeneral, DateTime.UtcNow.ToFileTime());
        }

        /// <summary>
        /// Return the (modelled) PermanentRangeLow property
        /// </summary>
        public double RangeLow
        {
            get { return _rangeLow; }
        }

        /// <summary>
        /// Return the (modelled) PermanentRangeHigh property
        /// </summary>
        public double RangeHigh
        {
            get { return _rangeHigh; } 
        }

        public TagValue TagRead(string elementName, IList<PSIAttribute> attributes)
        {
            if (IsElementSupported(elementName, false))
            {
                // Perform scaling only if requested
                ScalingMode scalingMode = PSIAttribute.GetScalingMode(attributes);
                // Only Percent mode converts. Any other mode returns the stored engineering value
                // unchanged.
                if (scalingMode == ScalingMode.Percent)
                {
                    IPSIValue percentValue;
                    ConvertValueFromEngToPercent(out percentValue, _value.Value);

                    // Clamped requested range to 0-100 percent
                    Quality qual = _value.Quality;
                    // Limits are checked against the percent bounds. A reading outside them is
                    // marked Uncertain with the EuUnits substatus.
                    qual.LimitStatus = TagValueScaling.GetPSIValueQualityLimit(percentValue, TagValueScaling.DEFAULT_PERCENT_LOW, TagValueScaling.DEFAULT_PERCENT_HIGH);
                    if (qual.LimitStatus != QualityLimit.None)
                    {
                        qual.GeneralStatus = QualityGeneral.Uncertain;
                        qual.Substatus = (byte)TagSubStatus.EuUnits;
                    }

                    // dont pass on the old percent value
                    return new TagValue(percentValue, qual, _value.Timestamp);
                }
                else
                {
                    return _value;
                }
            }
            else
            {
                // An unsupported element yields a null value, BadInvalidArgument quality and a
                // zero timestamp.
                return new TagValue(null, Quality.BadInvalidArgument, 0);
            }
        }

        public TagWriteStatus TagWrite(string elementName, IPSIValue value, int[] indices, IList<PSIAttribute> attributes)
        {
            OperationStatus genStatus = OperationStatus.Successful;  // return value

            // Writes accept only "" or "Field". "Valid" is read-only.
            if (IsElementSupported(elementName, true))  // for write we need the actual element to be anything blank
            {
                IPSIValue engValue = value;
                QualityLimit info = QualityLimit.None;

                // scale the value (as appropriate)
                ScalingMode scalingMode = PSIAttribute.GetScalingMode(attributes);
                // Non-scalable types skip conversion and range checks, so engValue stays as
                // received and info stays None.
                if (_type.IsScalable)
                {
                    bool checkRange = PSIAttribute.GetCheckRange(attributes);

                    // convert the incoming value to an engineering value
                    if (scalingMode == ScalingMode.Percent)
                    {
                        // the incomign value is a percentage of the range low and high values
                        ConvertValueFromPercentToEng(out engValue, value);
                    }
                    else
                    {
                        // the incoming value is already an engineering value, and can perform 
                        // simple conversion to modelled type
                        engValue = TagValueScaling.ConvertPSIValueToType(value, _type.TypeInformation, TagValueScaling.DEFAULT_SCALING_PRECISION, false);
                    }

                    // check for a range violation
                    info = TagValueScaling.GetPSIValueQualityLimit(engValue, RangeLow, RangeHigh);
                    // A range violation fails the write only when check-range is requested.
                    // Otherwise the write proceeds and quality becomes Uncertain below.
                    if (checkRange && (info == QualityLimit.Low || info == QualityLimit.High))
                    {
                        Logger.Write("Write failed due to the value being out of range for the local tag " + Reference, 20, TraceEventType.Error, "PSIClient");
                        genStatus = OperationStatus.PSIParameterOutOfRange;
                    }
                }

                // back to the main action - performing the write ...
                if (genStatus == OperationStatus.Successful && indices != null && indices.Length > 0)
                {
                    if (indices.Length == 1)
                    {
                        // quick sanity check: Does the target tag type support arrays, and is the index greater than 0 and less than the maximum array length?
                        if (indices[0] != 0 && (!_type.IsArray || (indices[0] < 0 || indices[0] >= _type.ArraySize)))
                        {
                            Logger.Write("Write failed due to the index being out of range for the local tag " + Reference, 20, TraceEventType.Error, "PSIClient");
                            genStatus = OperationStatus.IndexOutOfRange;
                        }
                    }
                    else
                    {
                        // multi-index arrays not supported; nested arrays not supported by PSI protocol
                        Logger.Write("Write failed due to no support for multi-dimensional array writes for the local tag " + Reference, 20, TraceEventType.Error, "PSIClient");
                        genStatus = OperationStatus.IndexOutOfRange;
                    }
                }

                // all status, type correctness checks passed.  attempt the data write operations now ...
                if (genStatus == OperationStatus.Successful)
                {
                    // The actual write is to some index in an array, so update the internal value ...
                    IPSIValue updatedValue = ConvertValueToLocal(_value.Value, engValue, indices);
                    Timestamp psiTimestamp = DateTime.UtcNow.ToFileTime();

                    // Apply the against the quality, if any, based on any range violation from intf.
                    Quality psiQuality = new Quality(QualityGeneral.Good, (ushort)TagSubStatus.NonSpecific, info);
                    if (info != QualityLimit.None)
                    {
                        psiQuality.GeneralStatus = QualityGeneral.Uncertain;
                        psiQuality.Substatus = (byte)TagSubStatus.EuUnits;
                    }

                    _value = new TagValue(updatedValue, psiQuality, psiTimestamp);

                    // Notify all subscriptions of the value change
                    for (int i = 0; i < _subscriptions.Count; i++ )
                    {
                        LocalTagSubscription subscription = _subscriptions[i];
                        // Subscribers receive the value as written, together with its scaling
                        // mode, not engValue.
                        subscription.LocalValueUpdate(value, _value.Timestamp, scalingMode , indices, false);
                    }
                }
            }
            else // element not supported
            {
                genStatus = OperationStatus.PSIElementNotSupported;   // General error (write case)
            }

            // Failures come back as a status, never as exceptions.
            return new TagWriteStatus(genStatus, null, false);
        }

        public IList<TagProperty> TagReadProperty(IList<PropertyId> propertyIds)
        {
            IList<TagProperty> outputProperties = new List<TagProperty>();

            // Output follows the request order. Unknown ids are omitted, and a repeated id appears
            // once per request.
            foreach (PropertyId id in propertyIds)
            {
                foreach (TagProperty prop in _properties)
                {
                    if (prop.Id == id)
                    {
                        outputProperties.Add(prop);
                        break;
                    }
                }
            }

            return outputProperties;
        }

        /// <summary>
        /// Converts an engineering value to a percentage of the scaling range
        /// </summary>
        /// <param name="percentValue"></param>
        /// <param name="engValue"></param>
        public void ConvertValueFromEngToPercent(out IPSIValue percentValue, IPSIValue engValue)
        {
            // Passing false here applies the engineering-to-percent direction.
            // ConvertValueFromPercentToEng passes true for the inverse.
            TagValueScaling.ApplyScaling(engValue, out percentValue, _type.TypeInformation, _percentScalingFactor, _percentScalingOffset,
                TagValueScaling.DEFAULT_SCALING_PRECISION, false, false);
        }

        public void ConvertValueFromPercentToEng(out IPSIValue engValue, IPSIValue percentValue)
        {
            TagValueScaling.ApplyScaling(percentValue, out engValue, _type.TypeInformation, _percentScalingFactor, _percentScalingOffset,
                TagValueScaling.DEFAULT_SCALING_PRECISION, true, false);
        }

        /// <summary>
        /// Comparison ignores case. A null name compares below "" and so is never supported.
        /// </summary>
        public bool IsElementSupported(string elementName, bool isWriteOperation)
        {
            // Currently only the legacy element fields empty and "Field" are supported 
            // "Valid" is also supported, but only for read, not write
            bool isElementSupported = (string.Compare(elementName, "", true) == 0) ||
                                      (string.Compare(elementName, "Field", true) == 0);

            // Check for other element suffixes, unless it is a write operation
            if (isWriteOperation == false && isElementSupported == false)
            {
                isElementSupported = (string.Compare(elementName, "Valid", true) == 0);
            }

            return isElementSupported;
        }

        #region ITag Implementation

        /// <summary>
        /// A local tag has nothing to resolve, so this is a no-op.
        /// </summary>
        public override void Resolve()
        {
            // Do nothing as yet...
        }

        public override void Unresolve()
        {
            // Do nothing as yet...
        }

        public override void AddSubscription(ISubscription sub)
        {
            // Duplicates are allowed, and each copy is notified on every write.
            _subscriptions.Add((LocalTagSubscription)sub);
        }

        // remove a subscription from this tag.
        public override void RemoveSubscription(ISubscription sub)
        {
            _subscriptions.Remove((LocalTagSubscription)sub);
        }
        #endregion

        #region Property Methods

        /// <summary>
        /// Internal access to the LocalTag value
        /// </summary>
        internal TagValue Value
        {
            get { return _value; }
        }

        #endregion

        #region Helper Methods

        public IPSIValue ConvertValueToLocal(IPSIValue oldValue, IPSIValue value, int[] indices)
        {
            IPSIValue updatedValue = value;

            // Extract the array index from the tag names
            // If the array index was 0 and the tag is not an array just ignore it
            // or else we get an error creating the array
            if (_type.IsArray == false && indices != null && indices.Length == 1 && indices[0] == 0)
            {
                indices = null;
            }

            if (indices != null)
            {
                if (oldValue != null)
                {
                    // The new element is written into an array built from the old value.
                    updatedValue = IPSIValue.CreatePSIValueArray(oldValue, indices, updatedValue);
                }
                else
                {
                    // An indexed write with no previous value yields null.
                    updatedValue = null;
                }
            }
            else if (oldValue != null && oldValue.TypeInformation != value.TypeInformation)
            {
                // The stored value's type is kept. An incoming value of another type is converted
                // to it.
                updatedValue = IPSIValue.CreatePSIValue(oldValue.TypeInformation, value);
            }

            // return the updated PSI value ...
            return updatedValue;
        }
        #endregion
    }
}
