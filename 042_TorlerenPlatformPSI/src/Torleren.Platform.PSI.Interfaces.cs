namespace Torleren.Platform.PSI
{
    using Torleren.Platform.Logging;
	using Torleren.Platform.Transport;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters;
    using Torleren.Platform.Transport;

    public class PSIInterfacesLoggingCategories
    {
        // General logging categories
        public const string PSIInterfaces = "PSIInterfaces"; 
    }

    /// <summary>
    /// Provides directives on what action to carry out on a tag's value
    /// </summary>
    [Serializable]
    public struct PSIAttribute : ISelfSerializable
    {
        /// <summary>
        /// The id of the attribute
        /// </summary>
        public AttributeId Id;

        /// <summary>
        /// The provided value
        /// </summary>
        public IPSIValue Value;

        /// <summary>
        /// True if the attribute is mandatory
        /// </summary>
        public bool Required;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The id of the attribute</param>
        /// <param name="value">The provided value</param>
        /// <param name="required">True if the attribute is mandatory</param>
        public PSIAttribute(AttributeId id, IPSIValue value, bool required)
        {
            this.Id = id;
            this.Value = value;
            this.Required = required;
        }

        /// <summary>
        /// Serializes this object to the specified BinaryWriter.
        /// </summary>
        /// <param name="bw">The BinaryWriter to write to.</param>
        /// <param name="version">Version of the message being serialized.</param>
        /// <returns>The number of bytes written</returns>
        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write((UInt16)Id);
            bw.Write(Required);
            // The byte count is 2 for the id, 1 for the bool (BinaryWriter writes a bool as one
            // byte), plus whatever the value writes. Size must stay in step with this.
            return sizeof(UInt16) + sizeof(Byte) + IPSIValue.SerializePSIValue(bw, Value);
        }

        /// <summary>
        /// Deserializes the object from the specified BinaryReader.
        /// </summary>
        /// <param name="br">The BinaryReader to read from</param>
        /// <param name="version">Version of the message being deserialized.</param>
        /// <returns>The number of bytes deserialized</returns>
        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            // Fields are read in the order Serialize writes them: id, required flag, value.
            // Changing one side without the other corrupts the stream.
            Id = (AttributeId)br.ReadUInt16();
            Required = br.ReadBoolean();
            return sizeof(UInt16) + sizeof(Byte) + IPSIValue.DeserializePSIValue(br, out Value);
        }

        /// <summary>
        /// Calculates the size of the PSIAttribute as if it was serialized.
        /// </summary>
        /// <param name="version">Version of the message being serialized.</param>
        /// <returns>The size of the object in bytes</returns>
        public int Size(MessageVersion version)
        {
            // This must equal the count Serialize returns, or message length calculations will not
            // match the bytes written.
            return sizeof(UInt16) + sizeof(Byte) + IPSIValue.Size(Value);
        }

        /// <summary>
        /// Return the scaling mode value from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The scaling mode from the list otherwise the default scaling mode</returns>
        public static ScalingMode GetScalingMode(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.ScalingMode);
            if (attribute != null)
            {
                // The stored value is converted to a byte and then cast. An unknown number still
                // yields a ScalingMode value, with no validation.
                return (ScalingMode)attribute.Value.Value.ToByte(null);
            }

            // With no attribute present, values default to Scaled.
            return ScalingMode.Scaled;
        }

        /// <summary>
        /// Return the check range value from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The check range value from the list. Otherwise the default value.</returns>
        public static bool GetCheckRange(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.CheckRange);
            if (attribute != null)
            {
                return attribute.Value.Value.ToBoolean(null);
            }

            // Range checking is on unless an attribute turns it off.
            return true;
        }

        /// <summary>
        /// Return the local write value from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The local write value from the list. Otherwise the default value.</returns>
        public static bool GetLocalWrite(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.LocalWrite);
            if (attribute != null)
            {
                return attribute.Value.Value.ToBoolean(null);
            }

            return true;
        }

        /// <summary>
        /// Return the poll rate attribute from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The poll rate from the list. Otherwise the default value.</returns>
        public static uint GetPollRate(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.PollRate);
            if (attribute != null)
            {
                return attribute.Value.Value.ToUInt32(null);
            }

            // With no attribute the poll rate is 0 and the deadband below is 0, leaving the choice
            // of meaning to the caller.
            return 0;
        }

        /// <summary>
        /// Return the dead band attribute from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The dead band from the list. Otherwise the default value.</returns>
        public static double GetDeadband(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.Deadband);
            if (attribute != null)
            {
                return attribute.Value.Value.ToDouble(null);
            }

            return 0;
        }

        /// <summary>
        /// Return the round to format attribute from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The round to format value from the list otherwise the default round to format value</returns>
        public static bool GetRoundToFormat(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.RoundToFormat);
            if (attribute != null)
            {
                return attribute.Value.Value.ToBoolean(null);
            }

            return false;
        }

        /// <summary>
        /// Return the regional format attribute from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The regional format from the list. Otherwise the default regional format.</returns>
        public static bool GetRegionalFormat(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.RegionalFormat);
            if (attribute != null)
            {
                return attribute.Value.Value.ToBoolean(null);
            }

            return false;
        }

        /// <summary>
        /// Return the cluster/location name attribute from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The cluster/location name from the list otherwise the default cluster/location name</returns>
        public static string GetElementName(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.ElementName);
            if (attribute != null)
            {
                return attribute.Value.Value.ToString();
            }

            // With no attribute the name is an empty string rather than null.
            return "";
        }

        /// <summary>
        /// Return the item name attribute from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The item name from the list otherwise the default item name</returns>
        public static string GetItemName(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.ItemName);
            if (attribute != null)
            {
                return attribute.Value.Value.ToString();
            }

            return "";
        }

        /// <summary>
        /// Return the light subscription mode attribute from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The light sunscription mode from the list otherwise the default light subscription mode</returns>
        public static bool GetLightSubscriptionMode(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.LightSubscriptionMode);
            if (attribute != null)
            {
                return attribute.Value.Value.ToBoolean(null);
            }

            return false;
        }

        /// <summary>
        /// Return the client subscription mode attribute from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to get the value from</param>
        /// <returns>The client subscription mode from the list otherwise the default client subscription mode</returns>
        public static bool GetClientSubscriptionMode(IList<PSIAttribute> attributes)
        {
            PSIAttribute? attribute = GetAttribute(attributes, AttributeId.ClientSubscriptionMode);
            if (attribute != null)
            {
                return attribute.Value.Value.ToBoolean(null);
            }

            // Client subscription mode defaults to on, while light subscription mode defaults to
            // off.
            return true;
        }

        /// <summary>
        /// Return the specified attribute value from the attribute list
        /// </summary>
        /// <param name="attributes">The attribute list to retrieve the value from</param>
        /// <param name="id">The id of the attribute to find</param>
        /// <returns>The attribute object in the list with the specified id</returns>
        public static PSIAttribute? GetAttribute(IList<PSIAttribute> attributes, AttributeId id)
        {
            // A null list is treated as empty, so every Get* helper falls back to its default.
            if (attributes != null)
            {
                // The first match wins; any later duplicates of the same id are ignored.
                foreach (PSIAttribute attribute in attributes)
                {
                    if (attribute.Id == id)
                    {
                        return attribute;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Defines an s-ISerializable class holding property written with a given tag value
    /// </summary>
    [Serializable]
    public struct TagProperty : ISelfSerializable
    {
        /// <summary>
        /// Property identifier
        /// </summary>
        public PropertyId Id;

        /// <summary>
        /// Property value
        /// </summary>
        public IPSIValue Value;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Id">Property identifier</param>
        /// <param name="Value">Property value</param>
        public TagProperty(PropertyId Id, IPSIValue Value)
        {
            this.Id = Id;
            this.Value = Value;
        }

        /// <summary>
        /// Serializes this object to the specified BinaryWriter.
        /// </summary>
        /// <param name="bw">The BinaryWriter to write to.</param>
        /// <param name="version">Version of the message being serialized.</param>
        /// <returns>The number of bytes written</returns>
        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write((UInt16)Id);
            // The layout is a 2-byte id followed by the value, with no required flag, unlike
            // PSIAttribute.
            return sizeof(UInt16) + IPSIValue.SerializePSIValue(bw, Value);
        }

        /// <summary>
        /// Deserializes the object from the specified BinaryReader.
        /// </summary>
        /// <param name="br">The BinaryReader to read from</param>
        /// <param name="version">Version of the message being deserialized.</param>
        /// <returns>The number of bytes deserialized</returns>
        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            Id = (PropertyId)br.ReadUInt16();
            return sizeof(UInt16) + IPSIValue.DeserializePSIValue(br, out Value);
        }

        /// <summary>
        /// Calculates the size of the tag property as if it was serialized.
        /// </summary>
        /// <param name="version">Version of the message being serialized.</param>
        /// <returns>The size of the object in bytes</returns>
        public int Size(MessageVersion version)
        {
            // This must match the byte count that Serialize returns.
            return sizeof(UInt16) + IPSIValue.Size(Value);
        }
    }

    /// <summary>
    /// This class provides functionality for scaling of tag values
    /// </summary>
    public class TagValueScaling
    {
        /// <summary>
        /// The private constructor prevents instances; every member is static.
        /// </summary>
        private TagValueScaling()
        {
        }

        /// <summary>
        /// Gets the default value of the gigen tagType
        /// </summary>
        /// <param name="tagType">Type of the tag</param>
        /// <param name="rangeLow">Range from of the tag</param>
        /// <param name="rangeHigh">Range to of the tag</param>
        /// <returns>Default PSI Value</returns>
        public static IPSIValue DefaultValue(TypeDescriptor tagType, double rangeLow, double rangeHigh)
        {
            IPSIValue currentValue = null;

            if (!tagType.IsArray)
            {
                // Scalar and array tags are built separately; the array form uses
                // tagType.ArraySize for its element count.
                currentValue = IPSIValue.CreatePSIValue(tagType.ValueType);
            }
            else
            {
                currentValue = IPSIValue.CreatePSIValueArray(tagType.ValueType, tagType.ArraySize);
            }

            // A type's zero default can fall outside the tag's range, for example a range of
            // 10..20. Scalable tags then start at rangeLow instead, so the initial value is in
            // range.
            if (tagType.IsScalable && (GetPSIValueQualityLimit(currentValue, rangeLow, rangeHigh) != QualityLimit.NotLimited))
            {
                if (!tagType.IsArray)
                {
                    currentValue = IPSIValue.CreatePSIValue(tagType.ValueType, rangeLow);
                }
                else
                {
                    currentValue = IPSIValue.CreatePSIValueArray(tagType.ValueType, tagType.ArraySize, rangeLow);
                }
            }

            return currentValue;
        }

        /// <summary>
        /// Applies the scaling on the given tag value.
        /// </summary>
        /// <param name="inValue">Original value of the tag</param>
        /// <param name="outValue">Returned value after scaling</param>
        /// <param name="typeInfo">Type of the tag</param>
        /// <param name="scalingFactor">Scaling factor</param>
        /// <param name="scalingOffset">Scaling offset</param>
        /// <param name="scalingPrecision">Scaling precision</param>
        /// <param name="unscale">True if it is trying to unscale the value.</param>
        /// <param name="roundToFormat">True if it is rounding value to the format</param>
        public static void ApplyScaling(IPSIValue inValue, out IPSIValue outValue, TypeInformation typeInfo, double scalingFactor, double scalingOffset, int scalingPrecision, bool unscale, bool roundToFormat)
        {
            if (!unscale)
            {
                // Any non-default factor or offset forces a double result, so scaling an integer
                // tag never truncates the fraction. Unscaling keeps the caller's type so the
                // device receives its native type.
                if ((scalingFactor != DEFAULT_SCALING_FACTOR) || (scalingOffset != DEFAULT_SCALING_OFFSET))
                {
                    typeInfo = TypeManager.DoubleInfo;
                }
            }

            // Scaled float values are widened to double as well, even when factor and offset are
            // the defaults.
            if ((!unscale) && (typeInfo.Code == TypeCode.Single))
            {
                typeInfo = TypeManager.DoubleInfo;
            }

            outValue = null;
            if (!inValue.IsArray)
            {
                // The value is read as double before scaling, so every element type goes through
                // double arithmetic.
                IConvertible scaledValue = (IConvertible)ScaleSingleValue(inValue.GetAsDouble(0), scalingFactor, scalingOffset, unscale);
                IConvertible convertedValue = ConvertSingleValueToType(scaledValue, typeInfo, scalingPrecision, roundToFormat);
                outValue = IPSIValue.CreatePSIValue(typeInfo.Code, convertedValue);
            }
            else
            {
                IConvertible[] outArray = new IConvertible[inValue.ArraySize];
                for (int i = 0; i < inValue.ArraySize; i++)
                {
                    IConvertible scaledValue = (IConvertible)ScaleSingleValue(inValue.GetAsDouble(i), scalingFactor, scalingOffset, unscale);
                    IConvertible convertedValue = ConvertSingleValueToType(scaledValue, typeInfo, scalingPrecision, roundToFormat);
                    outArray[i] = convertedValue;
                }
                outValue = IPSIValue.CreatePSIValueArray(typeInfo.Code, outArray);
            }
        }

        /// <summary>
        /// This method calculates the scaling factor and offset that is needed to scale values between 
        /// the client and device. The scaling factor and offset required for scaling client values to 
        /// device values are different than the scaling factor and offset required for scaling device values 
        /// to client values because the PLC can have for example, a % float range while the client tag 
        /// has will have a user specified range.
        /// </summary>
        /// <param name="scalingFactor">Scaling factor</param>
        /// <param name="scalingOffset">Scaling offset</param>
        /// <param name="fromScaleZero">Zero (low) scale value of the source device</param>
        /// <param name="fromScaleFull">Full (high) scale value of the source device</param>
        /// <param name="toScaleZero">Zero (low) scale value of the destination device</param>
        /// <param name="toScaleFull">Full (high) scale value of the destination device</param>
        public static void CalcScalingFactor(out double scalingFactor, out double scalingOffset, double fromScaleZero, double fromScaleFull, double toScaleZero, double toScaleFull)
        {
            double fromRange = fromScaleFull - fromScaleZero;
            double toRange = toScaleFull - toScaleZero;

            // A zero source span would divide by zero; using 1 instead makes the factor equal the
            // destination span. Example: from 5..5 to 0..100 gives factor 100 and offset -500.
            if (fromRange == 0.0)
            {
                fromRange = 1.0;
            }

            // Example: from 0..100 to 0..32767 gives factor 327.67 and offset 0. From 4..20 to
            // 0..100 gives factor 6.25 and offset -25.
            double sf = toRange / fromRange;
            double so = 0.0;

            // Identical ranges yield exactly the defaults. That lets ApplyScaling see them as "no
            // scaling" and keep the original type.
            if ((sf == DEFAULT_SCALING_FACTOR) && (toScaleZero == fromScaleZero))
            {
                so = DEFAULT_SCALING_OFFSET;
            }
            else
            {
                so = toScaleZero - (fromScaleZero * sf);
            }

            scalingFactor = sf;
            scalingOffset = so;

            // If there is a divide by zero for a division then change so that it defaults.
            if (double.IsNaN(scalingFactor) || double.IsNaN(scalingOffset))
            {
                scalingFactor = DEFAULT_SCALING_FACTOR;
                scalingOffset = DEFAULT_SCALING_OFFSET;
            }
        }

        /// <summary>
        /// This method provides the quality limit (BelowLow, AboveHigh) that the given value falls 
        /// within the specified range.
        /// </summary>
        /// <param name="value">Value to validate the quality limit.</param>
        /// <param name="rangeLow">Low value of the range</param>
        /// <param name="rangeHigh">High value of the range</param>
        /// <returns>Quality limit of where the given value falls above or below the range</returns>
        public static QualityLimit GetPSIValueQualityLimit(IPSIValue value, double rangeLow, double rangeHigh)
        {
            return GetPSIValueQualityLimit(value, rangeLow, rangeHigh, false);
        }

        /// <summary>
        /// This method provides the quality limit (BelowLow, AboveHigh) that the given value falls 
        /// within the specified range.  The unscale parameter is provided to prevent race conditions
        /// in ExOpc Client Tags where write values were failing when low range was just larger than the
        /// controller value and unscale was true.
        /// </summary>
        /// <param name="value">Value to validate the quality limit.</param>
        /// <param name="rangeLow">Low value of the range</param>
        /// <param name="rangeHigh">High value of the range</param>
        /// <param name="unscale">True if unscaling is being performed on PLC write operation</param>
        /// <returns>Quality limit of where the given value falls above or below the range</returns>
        public static QualityLimit GetPSIValueQualityLimit(IPSIValue value, double rangeLow, double rangeHigh, bool unscale)
        {
            QualityLimit result = QualityLimit.NotLimited;

            // Low and high are normalised with Max and Min, so a reversed range (rangeLow greater
            // than rangeHigh) is checked the same as the ordered one.
            double tempHigh = Math.Max(rangeHigh, rangeLow);
            double tempLow = Math.Min(rangeHigh, rangeLow);

            // Get the array size of the tag
            int arraySize = value.ArraySize;

            if (unscale)
            {
                double rangePercent = rangeHigh - rangeLow;
                // Each element overwrites result, so an array reports the limit of the last
                // out-of-range element. An element back in range does not reset it to NotLimited.
                for (int i = 0; i < arraySize; i++)
                {
                    double convertedValue = value.GetAsIConvertible(i).ToDouble(null);

                    // Out of range is judged first against FLT_EPSILON, then confirmed against a
                    // tolerance of one ten-thousandth of the range span, capped at 0.5. Example:
                    // range 0..100 gives tolerance 0.01, so -0.005 is not flagged but -0.02 is
                    // BelowLow.
                    if (((tempLow - convertedValue) > FLT_EPSILON) || ((convertedValue - tempHigh) > FLT_EPSILON))
                    {
                        // rangePercent is rangeHigh minus rangeLow, so a reversed range gives a
                        // negative span; Math.Abs keeps the tolerance positive either way.
                        double tolerance = Math.Min(Math.Abs(rangePercent / 10000), 0.5);

                        if (convertedValue + tolerance < tempLow)
                        {
                            result = QualityLimit.BelowLow;
                        }
                        else if ((convertedValue - tolerance) > tempHigh)
                        {
                            result = QualityLimit.AboveHigh;
                        }
                    }

                }
            }
            else
            {
                // Without unscale only the FLT_EPSILON margin applies; 0.0000001 below the low end
                // is still NotLimited.
                for (int i = 0; i < arraySize; i++)
                {
                    double convertedValue = value.GetAsIConvertible(i).ToDouble(null);

                    if ((tempLow - convertedValue) > FLT_EPSILON)
                    {
                        result = QualityLimit.BelowLow;
                    }
                    else if ((convertedValue - tempHigh) > FLT_EPSILON)
                    {
                        result = QualityLimit.AboveHigh;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This method converts raw is used for converting from PLC to client from raw PSI value to converted psi value
        /// </summary>
        /// <param name="rawPSIValue">Raw PSI value to convert.</param>
        /// <param name="typeInfo">Type information</param>
        /// <param name="scalingPrecision">Scaling precision</param>
        /// <param name="roundToFormat">True if it is rounding value to the format </param>
        /// <returns>Converted PSI value.</returns>
        public static IPSIValue ConvertPSIValueToType(IPSIValue rawPSIValue, TypeInformation typeInfo, int scalingPrecision, bool roundToFormat)
        {
            IPSIValue returnValue = rawPSIValue;

            // If roundToFormat then always use floats to create the value
            if (roundToFormat)
            {
                typeInfo = TypeManager.DoubleInfo;
            }

            if (!rawPSIValue.IsArray)
            {
                IConvertible rawValue = rawPSIValue.GetAsIConvertible(0);
                IConvertible convertedValue = ConvertSingleValueToType(rawValue, typeInfo, scalingPrecision, roundToFormat);

                // When no conversion or rounding took place, the same value object is returned
                // rather than a copy.
                if (ReferenceEquals(rawValue, convertedValue))
                {
                    returnValue = rawPSIValue;
                }
                else
                {
                    returnValue = IPSIValue.CreatePSIValue(typeInfo.Code, convertedValue);
                }
            }
            else
            {
                IConvertible[] outArray = new IConvertible[rawPSIValue.ArraySize];
                for (int i = 0; i < rawPSIValue.ArraySize; i++)
                {
                    IConvertible rawValue = rawPSIValue.GetAsIConvertible(i);
                    IConvertible convertedValue = ConvertSingleValueToType(rawValue, typeInfo, scalingPrecision, roundToFormat);
                    outArray[i] = convertedValue;
                }
                returnValue = IPSIValue.CreatePSIValueArray(typeInfo.Code, outArray);
            }

            return returnValue;
        }

        /// <summary>
        /// A method for scaling a value according to the scaling factor and offset
        /// </summary>
        /// <param name="valueToScale">Value to scale</param>
        /// <param name="scalingFactor">Scaling factor</param>
        /// <param name="scalingOffset">Scaling offset</param>
        /// <param name="unscale">True if it is trying to unscale the value.</param>
        /// <returns>Returned scaled value</returns>
        private static double ScaleSingleValue(double valueToScale, double scalingFactor, double scalingOffset, bool unscale)
        {
            double returnValue = valueToScale;

            if (unscale)
            {
                // Unscaling inverts scaling: (v - offset) / factor. A factor of 0 gives an
                // infinity or NaN here, which the conversion below may fail on and then hand back
                // unchanged.
                returnValue = (valueToScale - scalingOffset) / scalingFactor;
            }
            else
            {
                returnValue = (valueToScale * scalingFactor) + scalingOffset;
            }

            return returnValue;
        }

        /// <summary>
        /// A method for rurnign a raw value to the specified type
        /// </summary>
        /// <param name="rawValue">Value to convert</param>
        /// <param name="typeInfo">Type to convert to</param>
        /// <param name="scalingPrecision">Precision to convert value</param>
        /// <param name="roundToFormat">True if it is rounding value to the format</param>
        /// <returns>Returned converted value</returns>
        private static IConvertible ConvertSingleValueToType(IConvertible rawValue, TypeInformation typeInfo, int scalingPrecision, bool roundToFormat)
        {
            IConvertible returnValue = rawValue;

            if (roundToFormat)
            {
                // Rounding happens only when precision differs from the -5555 sentinel and lies in
                // 0..15, the range Math.Round accepts for digits. Midpoints round away from zero,
                // so 2.345 at precision 2 becomes 2.35 rather than banker's 2.34.
                if ((scalingPrecision != DEFAULT_SCALING_PRECISION) && (scalingPrecision >= 0 && scalingPrecision <= 15))
                {
                    returnValue = (IConvertible)Math.Round(returnValue.ToDouble(null), scalingPrecision, MidpointRounding.AwayFromZero);
                }
            }

            // If the value already has the target type code it is returned as is.
            // ConvertPSIValueToType relies on that reference to reuse the original PSI value.
            try
            {
                if (typeInfo.Code != returnValue.GetTypeCode())
                {
                    returnValue = (IConvertible)returnValue.ToType(typeInfo.Type, null);
                }
            }
            catch
            {
                // On any conversion exception return raw value
                returnValue = rawValue;
            }

            return returnValue;
        }

        #region Constants

        /// <summary>
        /// The default scaling factor for scaling tag values
        /// </summary>
        public static double DEFAULT_SCALING_FACTOR = 1.0;

        /// <summary>
        /// The default scaling offset for scaling tag values
        /// </summary>
        public static double DEFAULT_SCALING_OFFSET = 0.0;

        /// <summary>
        /// A float type constant
        /// </summary>
        private static double FLT_EPSILON = 1.192092896E-07F;

        /// <summary>
        /// The default percentage low value when scalling
        /// </summary>
        public static double DEFAULT_PERCENT_LOW = 0.0;

        /// <summary>
        /// The default percentage high value when scaling
        /// </summary>
        public static double DEFAULT_PERCENT_HIGH = 100.0;

        /// <summary>
        /// The default scaling precision when rounding values
        /// </summary>
        public static int DEFAULT_SCALING_PRECISION = -5555;

        #endregion
    }
}
