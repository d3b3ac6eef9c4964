/*
 * Converts tag values between raw and scaled form in three modes. None applies engineering scaling
 * only when the engineering scales differ from the range scales, PSIValue only converts the type,
 * and Percent applies the percent factor and offset. Both directions use the same factors and
 * offsets through TagValueScaling.ApplyScaling, passing the boolean argument as false from raw to
 * scaled and true from scaled to raw. The class also exposes the configured limits, a default
 * value based on the range, and a percentage-to-range deadband conversion.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;

namespace Torleren.PelnoVik.DSServers
{
    public unsafe partial class BaseValueScaler : IValueScaler
    {
        private double _rangeDeadband;
        private double _rangeLow;
        private double _rangeHigh;
        private double _engLow;
        private double _engHigh;

        /// <summary>
        /// Factor and offset pairs used by ApplyScaling, for Percent mode and for None mode when
        /// scaling is active.
        /// </summary>
        private double _percentScalingFactor;
        private double _percentScalingOffset;

        private double _engScalingFactor;
        private double _engScalingOffset;

        private int _scalingPrecision;

        private TypeDescriptor _datatype;

        /// <summary>
        /// When true, None mode only converts the value type and IsScaled returns false.
        /// </summary>
        private bool _engScalesMatchRangeScales;
        private bool _isExponential;

        public virtual double RangeDeadband
        {
            get { return _rangeDeadband; }
        }

        public virtual double RangeLow
        {
            get { return _rangeLow; }
        }

        public virtual double RangeHigh
        {
            get { return _rangeHigh; }
        }

        public virtual double EngLow
        {
            get { return _engLow; }
        }

        public virtual double EngHigh
        {
            get { return _engHigh; }
        }

        public virtual IPSIValue DefaultValue
        {
            get
            {
                // The default value is derived from the data type and the range limits, not the
                // engineering limits.
                IPSIValue value = TagValueScaling.DefaultValue(_datatype, _rangeLow, _rangeHigh);

                GC.KeepAlive(this);
                return value;
            }
        }

        public virtual void ConvertValueFromRawToScaled(IPSIValue rawValue, out IPSIValue scaledValue, ScalingMode scaleMode, [MarshalAs(UnmanagedType.U1)] Boolean roundToFormat)
        {
            // A null raw value yields null in every mode, before the mode is checked.
            if (rawValue == null)
            {
                scaledValue = null;
                GC.KeepAlive(this);
                return;
            }
            switch (scaleMode)
            {
                case ScalingMode.None:
                    // apply only description scaling
                    if (_engScalesMatchRangeScales)
                    {
                        scaledValue = TagValueScaling.ConvertPSIValueToType(rawValue, _datatype.TypeInformation, _scalingPrecision, roundToFormat);
                    }
                    else
                    {
                        TagValueScaling.ApplyScaling(rawValue, out scaledValue, _datatype.TypeInformation, _engScalingFactor, _engScalingOffset, _scalingPrecision, false, roundToFormat);
                    }

                    break;
                case ScalingMode.PSIValue:
                    scaledValue = TagValueScaling.ConvertPSIValueToType(rawValue, _datatype.TypeInformation, _scalingPrecision, roundToFormat);
                    break;
                case ScalingMode.Percent:
                    // Percent mode uses the default precision instead of _scalingPrecision.
                    TagValueScaling.ApplyScaling(rawValue, out scaledValue, _datatype.TypeInformation, _percentScalingFactor, _percentScalingOffset, TagValueScaling.DEFAULT_SCALING_PRECISION, false, roundToFormat);
                    break;
                default:
                    // Any mode other than the three handled throws NotSupportedException.
                    throw new NotSupportedException();
            }

            GC.KeepAlive(this);
        }

        public virtual void ConvertValueFromScaledToRaw(IPSIValue scaledValue, out IPSIValue rawValue, ScalingMode scaleMode)
        {
            // Raw values are always produced with the default precision and without rounding to
            // the format, whatever precision the scaled side uses.
            switch (scaleMode)
            {
                case ScalingMode.None:
                    // remove only description scaling
                    if (_engScalesMatchRangeScales)
                    {
                        rawValue = TagValueScaling.ConvertPSIValueToType(scaledValue, _datatype.TypeInformation, TagValueScaling.DEFAULT_SCALING_PRECISION, false);
                    }
                    else
                    {
                        TagValueScaling.ApplyScaling(scaledValue, out rawValue, _datatype.TypeInformation, _engScalingFactor, _engScalingOffset, TagValueScaling.DEFAULT_SCALING_PRECISION, true, false);
                    }
                    break;

                case ScalingMode.PSIValue:
                    rawValue = TagValueScaling.ConvertPSIValueToType(scaledValue, _datatype.TypeInformation, TagValueScaling.DEFAULT_SCALING_PRECISION, false);
                    break;
                case ScalingMode.Percent:
                    TagValueScaling.ApplyScaling(scaledValue, out rawValue, _datatype.TypeInformation, _percentScalingFactor, _percentScalingOffset, TagValueScaling.DEFAULT_SCALING_PRECISION, true, false);
                    break;
                default:
                    throw new NotSupportedException();
            }

            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean IsScaled()
        {
            // Reports the same condition that makes None mode apply engineering scaling.
            bool result = !_engScalesMatchRangeScales;

            return result;
        }

        /// <summary>
        /// Converts a percentage of the range span to an absolute value. With RangeLow 4 and
        /// RangeHigh 20, a 25 percent deadband gives (20 - 4) * 25 / 100 = 4.
        /// </summary>
        public Double ConvertDeadbandFromPercentageToRange(Double percentageDeadband)
        {
            return (((_rangeHigh - _rangeLow) * percentageDeadband) / 100.0);
        }
    }
}
