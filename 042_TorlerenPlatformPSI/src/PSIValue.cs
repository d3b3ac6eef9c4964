using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Text;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// This class will provide typed access to the value of an OPC tag
    /// </summary>
    [Serializable]
    public sealed class PSIValue<T> : IPSIValue, IComparable<PSIValue<T>>, IEquatable<PSIValue<T>> where T : IConvertible, IComparable<T>
    {
        #region Private fields

        /// <summary>
        /// Holds the tag value for the life of the object. The parameterless constructor leaves it
        /// at default(T): zero, false, '\0' or DateTime.MinValue for value types, and null for
        /// string.
        /// </summary>
        private readonly T valueData;

        #endregion

        #region Constructors

        /// <summary>
        /// CreateValueObject(TypeCode) uses this to build a default-valued instance of each
        /// supported type.
        /// </summary>
        public PSIValue()
        {
        }

        /// <summary>
        /// For value types the null check never fires. Only a string can be null here, and it is
        /// refused so that a value built through this constructor always has an instance for the
        /// conversions to call.
        /// </summary>
        public PSIValue(T newValue)
        {
            if (newValue == null)
            {
                throw new ArgumentNullException();
            }

            valueData = newValue;
        }

        /// <summary>
        /// Takes the inner value of psVal; for string both objects then refer to the same immutable
        /// string. A null psVal throws NullReferenceException.
        /// </summary>
        public PSIValue(PSIValue<T> psVal)
        {
            valueData = psVal.valueData;
        }

        #endregion

        #region IPSIValue implementation

        /// <summary>
        /// Returns the inner value's type
        /// </summary>
        /// <returns>Inner value's type as TypeCode</returns>
        public override TypeCode TypeInformation => Type.GetTypeCode(typeof(T));

        /// <summary>
        /// A PSIValue is always a scalar: IsArray is false, ArraySize is 1, and every indexed
        /// getter accepts index 0 only.
        /// </summary>
        public override bool IsArray => false;

        public override int ArraySize => 1;

        /// <summary>
        /// Returns the inner value
        /// </summary>
        public T InnerValue => valueData;

        /// <summary>
        /// Returns the inner value found at the given index as a double
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a double</returns>
        public override double GetAsDouble(int index)
        {
            // Any index other than 0, negative ones included, throws ArgumentException. The same
            // guard opens each indexed getter below.
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            // A null provider means the current culture when the inner value is a string. For
            // example, "1.5" parses as 1.5 under en-US but as 15 under de-DE, where the dot is a
            // group separator.
            return ToDouble(null);
        }
        /// <summary>
        /// Returns the inner value found at the given index as an int
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as an int</returns>
        public override int GetAsInt32(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToInt32(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a float
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a float</returns>
        public override float GetAsSingle(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToSingle(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a string
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a string</returns>
        public override string GetAsString(int index)
        {
            // A null culture means the current thread's culture is used.
            return GetAsString(index, null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a string
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <param name="cultureInfo">The culture info to be used in place of the current thread's culture info for conversion to string</param>
        /// <returns>The inner value as a string</returns>
        public override string GetAsString(int index, CultureInfo cultureInfo)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            // The CultureInfo argument binds to the ToString(CultureInfo) overload, which formats
            // the inner value directly. A Boolean therefore comes out as True or False here, not
            // the 1 or 0 of ToString(IFormatProvider).
            return ToString(cultureInfo);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a bool
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a bool</returns>
        public override bool GetAsBoolean(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToBoolean(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a sbyte
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a sbyte</returns>
        public override sbyte GetAsSByte(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToSByte(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a byte
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a byte</returns>
        public override byte GetAsByte(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToByte(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as an uint
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as an uint</returns>
        public override uint GetAsUInt32(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToUInt32(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a char
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a char</returns>
        public override char GetAsChar(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToChar(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a ushort
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a ushort</returns>
        public override ushort GetAsUInt16(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToUInt16(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a short
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a short</returns>
        public override short GetAsInt16(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToInt16(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a ulong
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a ulong</returns>
        public override ulong GetAsUInt64(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToUInt64(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a long
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a long</returns>
        public override long GetAsInt64(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToInt64(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a decimal
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a decimal</returns>
        public override decimal GetAsDecimal(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToDecimal(null);
        }

        /// <summary>
        /// Returns the inner value found at the given index as a datetime
        /// </summary>
        /// <param name="index">The index of the inner value to be returned</param>
        /// <returns>The inner value as a datetime</returns>
        public override DateTime GetAsDateTime(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            return ToDateTime(null);
        }

        /// <summary>
        /// Returns a copy of the inner value at <paramref name="index"/> as an IConvertible.
        /// </summary>
        /// <param name="index">The index of the value in the array to return.</param>
        /// <returns>A copy of the value in the array.</returns>
        public override IConvertible GetAsIConvertible(int index)
        {
            if (index != 0)
            {
                throw new ArgumentException("Only index 0 is possible for non-arrays");
            }

            // For a value type the cast boxes a copy of the inner value.
            return ((IConvertible)valueData);
        }

        /// <summary>
        /// Serializes the current Value into the Byte format and sends the Byte[] to the BinaryWriter
        /// </summary>
        /// <param name="bw">BinaryWriter instance being used to packaged the data</param>
        /// <returns>integer indiacting the number of bytes packaged</returns>
        public override int Serialize(BinaryWriter bw)
        {
            // Returns the payload bytes this value accounts for. DeserializePSIValue reads each
            // type back with the same widths and returns the same counts, so the two switches must
            // change together.
            var bytesPackaged = 0;

            // TypeInformation depends on T alone, so an instance always takes the same branch
            // whatever value it holds.
            switch (TypeInformation)
            {
                case TypeCode.SByte:
                    bw.Write(valueData.ToSByte(null));
                    bytesPackaged = 1;
                    break;
                case TypeCode.Byte:
                    bw.Write(valueData.ToByte(null));
                    bytesPackaged = 1;
                    break;
                case TypeCode.Boolean:
                    bw.Write(valueData.ToBoolean(null));
                    bytesPackaged = 1;
                    break;
                case TypeCode.Int16:
                    bw.Write(valueData.ToInt16(null));
                    bytesPackaged = 2;
                    break;
                case TypeCode.Int32:
                    bw.Write(valueData.ToInt32(null));
                    bytesPackaged = 4;
                    break;
                case TypeCode.Double:
                    bw.Write(valueData.ToDouble(null));
                    bytesPackaged = 8;
                    break;
                case TypeCode.String:
                    // BinaryWriter.Write(string) puts a length prefix before the text encoded with
                    // the writer's encoding. The returned count comes from
                    // SerializationHelper.GetByteCount, the same call the reader side uses.
                    var valueStr = valueData.ToString(null);
                    bw.Write(valueStr);
                    bytesPackaged = SerializationHelper.GetByteCount(valueStr, Encoding.UTF8);
                    break;
                case TypeCode.UInt16:
                    bw.Write(valueData.ToUInt16(null));
                    bytesPackaged = 2;
                    break;
                case TypeCode.UInt32:
                    bw.Write(valueData.ToUInt32(null));
                    bytesPackaged = 4;
                    break;
                case TypeCode.Single:
                    bw.Write(valueData.ToSingle(null));
                    bytesPackaged = 4;
                    break;
                case TypeCode.Char:
                    // Written as a ushort so a char always takes two bytes.
                    // BinaryWriter.Write(char) would encode it with the writer's encoding at a
                    // variable width. The reader undoes this with ReadUInt16.
                    bw.Write((ushort)valueData.ToChar(null));
                    bytesPackaged = 2;
                    break;
                case TypeCode.Int64:
                    bw.Write(valueData.ToInt64(null));
                    bytesPackaged = 8;
                    break;
                case TypeCode.UInt64:
                    bw.Write(valueData.ToUInt64(null));
                    bytesPackaged = 8;
                    break;
                case TypeCode.Decimal:
                    bw.Write(valueData.ToDecimal(null));
                    bytesPackaged = 16;
                    break;
                case TypeCode.DateTime:
                    // Only reached when T is DateTime, so the cast through object succeeds.
                    // ToBinary packs ticks and Kind into one 64-bit value, which is written as 8
                    // bytes and restored by DateTime.FromBinary.
                    var dataToStore = ((PSIValue<DateTime>)(object)this).InnerValue.ToBinary();
                    bw.Write(dataToStore);
                    bytesPackaged = 8;
                    break;
                default:
                    // Any T whose TypeCode is not listed, such as Object, throws here.
                    throw new InvalidOperationException("Undefined Value TypeInformation");
            }

            return bytesPackaged;
        }

        /// <summary>
        /// Size of a typed value in bytes.
        /// </summary>
        /// <returns>Size in bytes.</returns>
        /// <remarks>
        /// This method is included to be more dollowing the PSIValue contract.
        /// </remarks>
        public override int Size()
        {
            var valueType = Type.GetTypeCode(typeof(T));
            // The table is indexed by the TypeCode's numeric value.
            var typeInfo = TypeManager.SupportedTypeInformation[(int)valueType];
            // Zero Width means use either Len(string) or 8.
            var width = typeInfo.Width;
            if (width == 0)
            {
                if (valueType == TypeCode.String)
                {
                    // The result varies with the current string and matches the count Serialize
                    // returns for it.
                    width = SerializationHelper.GetByteCount(valueData.ToString(null), Encoding.UTF8);
                }
                else if (valueType == TypeCode.DateTime)
                {
                    // Value serialised using ToBinary()/FromBinary() which is a 64-bit unsigned long.
                    width = sizeof(ulong);
                }
                else
                {
                    // What else has a zero width (string & datetime) - this exception is to examine if it happens.
                    throw new InvalidOperationException(string.Format("Undefined handling of Size() for type {0}", valueType));
                }
            }
            return width;
        }

        /// <summary>
        /// Determines if the difference between this value and <paramref name="compareTo"/> is
        /// greated than <paramref name="differentBy"/>.
        /// </summary>
        /// <param name="compareTo">The other value to compare this value with.</param>
        /// <param name="differentBy">The max amount this value can be different by.</param>
        /// <returns>True if this value is different from <paramref name="compareTo"/> by more than
        /// <paramref name="differentBy"/>.</returns>
        public override bool DifferenceCompare(IPSIValue compareTo, double differentBy)
        {
            // A missing value to compare with is treated as no difference.
            if (compareTo == null)
            {
                return false;
            }

            var current = ToDouble(null);
            var diff = compareTo.ToDouble(null);

            // We want differences to get reported if NaN was involved and they're not the same
            if (TypeInformation == TypeCode.Single || TypeInformation == TypeCode.Double)
            {
                // Only checked when this value is Single or Double. When this value is an integer
                // and the other side is NaN, the subtraction below gives NaN and the comparison
                // returns false.
                if (Double.IsNaN(current) || Double.IsNaN(diff))
                {
                    // Both NaN counts as unchanged; NaN against a number counts as a difference.
                    return !(Double.IsNaN(current) && Double.IsNaN(diff));
                }
            }

            // The test is strictly greater. With current 10.0 and compareTo 10.5, a differentBy of
            // 0.5 gives false and 0.4 gives true. A negative differentBy reports even equal
            // values.
            return Math.Abs(current - diff) > differentBy;
        }

        #endregion

        #region Type (in)sensitive value extraction methods

        #region Array Getter Methods

        /// <summary>
        /// Returns an array whose elements are the inner tag value
        /// </summary>
        /// <returns>The value of the tag stored in an single element array</returns>
        public override IConvertible[] GetAsArray()
        {
            // A new one-element array is built on each call and holds a boxed copy, so callers may
            // keep or change it.
            var innerValue = new IConvertible[1] { (IConvertible)valueData };

            return innerValue;
        }

        #endregion

        #region IConvertible Reimplementation

        /// <summary>
        /// Each conversion forwards to the inner value's IConvertible and keeps its range rules:
        /// PSIValue&lt;int&gt;(300).ToSByte throws OverflowException.
        /// </summary>
        public override sbyte ToSByte(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToSByte(provider);
        }

        public override double ToDouble(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToDouble(provider);
        }

        public override float ToSingle(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToSingle(provider);
        }

        public override bool ToBoolean(IFormatProvider provider)
        {
            // Numbers give true when non-zero. A string must read True or False, so "1" throws
            // FormatException.
            return ((IConvertible)valueData).ToBoolean(provider);
        }

        /// <summary>
        /// From Single, Double or Decimal this rounds to the nearest integer, with halves going to
        /// even: 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public override int ToInt32(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToInt32(provider);
        }

        public override ushort ToUInt16(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToUInt16(provider);
        }

        public override short ToInt16(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToInt16(provider);
        }

        public override string ToString(IFormatProvider provider)
        {
            var convertible = (IConvertible)valueData;

            // Only this IFormatProvider overload turns a Boolean into 1 or 0; ToString() and
            // ToString(CultureInfo) give True or False.
            if (TypeInformation == TypeCode.Boolean)
            {
                // Data Access BOOLEAN as BSTR values are represented with either a "1" or a "0".
                if (!valueData.ToBoolean(provider))
                    return "0";

                return "1";
            }

            return convertible.ToString(provider);
        }

        public override byte ToByte(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToByte(provider);
        }

        /// <summary>
        /// The code comes from T, not from the stored value. GetInnerValueAsIConvertible relies on
        /// this to choose its cast.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return Type.GetTypeCode(typeof(T));
        }

        public override object ToType(Type conversionType, IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToType(conversionType, provider);
        }

        public override uint ToUInt32(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToUInt32(provider);
        }

        public override ulong ToUInt64(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToUInt64(provider);
        }

        public override long ToInt64(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToInt64(provider);
        }

        public override decimal ToDecimal(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToDecimal(provider);
        }

        public override DateTime ToDateTime(IFormatProvider provider)
        {
            return ((IConvertible)valueData).ToDateTime(provider);
        }

        #endregion

        #endregion

        #region IEquatable Members

        public int CompareTo(PSIValue<T> other)
        {
            // A null other sorts before any value.
            if (ReferenceEquals(other, null))
            {
                return 1;
            }

            // For Single and Double, CompareTo treats NaN as equal to NaN and lower than every
            // number.
            return ((IComparable)valueData).CompareTo(other.valueData);
        }

        /// <summary>
        /// Compares this PSIValue with another for equality
        /// </summary>
        /// <remarks>
        /// Implementing this method saves up to 5x boxing and unboxing
        /// (over and above the boxing within ==) when a PSIValue is stored in
        /// an ICollection because the ICollection implementation is able to call
        /// the explicit implementation of Equals, therefore averting boxing.
        /// </remarks>
        /// <param name="other">PSIValue with which to compare this PSIValue</param>
        /// <returns>True if objects are equal otherwise false</returns>
        public bool Equals(PSIValue<T> other)
        {
            // Equality comes from IComparable<T>.CompareTo, not ==. Two NaN values are therefore
            // equal here, and strings compare by the current culture's rules.
            return (!ReferenceEquals(other, null) && valueData.CompareTo(other.valueData) == 0);
        }

        #endregion

        #region Base object overrides

        public override bool Equals(Object obj)
        {
            // Only the same T can match: PSIValue<int>(1) and PSIValue<long>(1) are not equal.
            var other = obj as PSIValue<T>;

            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            return valueData.GetHashCode();
        }

        public override string ToString()
        {
            // The cast selects the ToString(CultureInfo) overload; a null culture means the
            // current culture.
            return ToString((CultureInfo)null);
        }

        public override string ToString(CultureInfo cultureInfo)
        {
            return valueData.ToString(cultureInfo);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Deserializes the Object sent and populates the inner value
        /// </summary>
        /// <param name="br">BinaryReader instance being used to deserialize the data</param>
        /// <param name="valType">The value type inside the transport item</param>
        /// <param name="value">The value object returned; NULL if it could not be deserialized</param>
        /// <returns>integer indiacting the number of bytes packaged</returns>
        public static int DeserializePSIValue(BinaryReader br, TypeCode valType, out IPSIValue value)
        {
            // Static on the generic class, so the T used to call it has no effect; valType alone
            // decides what is read.
            sbyte sbytedata;
            byte bytedata;
            bool booldata;
            short shortdata;
            int intdata;
            double doubledata;
            string strdata;
            ushort ushortdata;
            uint uintdata;
            float floatdata;
            char chardata;
            long longdata;
            ulong ulongdata;
            decimal decimaldata;
            long datestore;
            DateTime date;
            var bytesUnpacked = 0;

            value = null;

            // Each case must read exactly what Serialize writes for that TypeCode. A stream that
            // ends early throws EndOfStreamException from the BinaryReader.
            switch (valType)
            {
                case TypeCode.SByte:
                    sbytedata = br.ReadSByte();
                    value = new PSIValue<sbyte>(sbytedata);
                    bytesUnpacked = 1;
                    break;
                case TypeCode.Byte:
                    bytedata = br.ReadByte();
                    value = new PSIValue<byte>(bytedata);
                    bytesUnpacked = 1;
                    break;
                case TypeCode.Boolean:
                    booldata = br.ReadBoolean();
                    value = new PSIValue<bool>(booldata);
                    bytesUnpacked = 1;
                    break;
                case TypeCode.Int16:
                    shortdata = br.ReadInt16();
                    value = new PSIValue<short>(shortdata);
                    bytesUnpacked = 2;
                    break;
                case TypeCode.Int32:
                    intdata = br.ReadInt32();
                    value = new PSIValue<int>(intdata);
                    bytesUnpacked = 4;
                    break;
                case TypeCode.Double:
                    doubledata = br.ReadDouble();
                    value = new PSIValue<double>(doubledata);
                    bytesUnpacked = 8;
                    break;
                case TypeCode.String:
                    strdata = br.ReadString();
                    value = new PSIValue<string>(strdata);
                    // Counted with the same SerializationHelper call Serialize uses, so the counts
                    // on both sides agree.
                    bytesUnpacked = SerializationHelper.GetByteCount(strdata, Encoding.UTF8);
                    break;
                case TypeCode.UInt16:
                    ushortdata = br.ReadUInt16();
                    value = new PSIValue<ushort>(ushortdata);
                    bytesUnpacked = 2;
                    break;
                case TypeCode.UInt32:
                    uintdata = br.ReadUInt32();
                    value = new PSIValue<uint>(uintdata);
                    bytesUnpacked = 4;
                    break;
                case TypeCode.Single:
                    floatdata = br.ReadSingle();
                    value = new PSIValue<float>(floatdata);
                    bytesUnpacked = 4;
                    break;
                case TypeCode.Char:
                    // Two bytes are read as a ushort, matching the ushort Serialize writes for a
                    // char.
                    chardata = (char)br.ReadUInt16();
                    value = new PSIValue<char>(chardata);
                    bytesUnpacked = 2;
                    break;
                case TypeCode.Int64:
                    longdata = br.ReadInt64();
                    value = new PSIValue<long>(longdata);
                    bytesUnpacked = 8;
                    break;
                case TypeCode.UInt64:
                    ulongdata = br.ReadUInt64();
                    value = new PSIValue<ulong>(ulongdata);
                    bytesUnpacked = 8;
                    break;
                case TypeCode.Decimal:
                    decimaldata = br.ReadDecimal();
                    value = new PSIValue<decimal>(decimaldata);
                    bytesUnpacked = 16;
                    break;
                case TypeCode.DateTime:
                    datestore = br.ReadInt64();
                    // Restores the ticks and Kind packed by ToBinary.
                    date = DateTime.FromBinary(datestore);
                    value = new PSIValue<DateTime>(date);
                    bytesUnpacked = 8;
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value TypeInformation");
            }

            return bytesUnpacked;
        }

        /// <summary>
        /// Creates a new PSIValue of the memory effectient <paramref name="valtype"/> with a null value.
        /// </summary>
        /// <param name="valtype">Type of new PSIValue</param>
        /// <returns>A new PSIValue that is of type <paramref name="valtype"/></returns>
        public static IPSIValue CreateValueObject(TypeCode valtype)
        {
            // Builds a value holding the type's default: zero, false, '\0' or DateTime.MinValue.
            IPSIValue value = null;

            switch (valtype)
            {
                case TypeCode.SByte:
                    value = new PSIValue<sbyte>();
                    break;
                case TypeCode.Byte:
                    value = new PSIValue<byte>();
                    break;
                case TypeCode.Boolean:
                    value = new PSIValue<bool>();
                    break;
                case TypeCode.Int16:
                    value = new PSIValue<short>();
                    break;
                case TypeCode.Int32:
                    value = new PSIValue<int>();
                    break;
                case TypeCode.Double:
                    value = new PSIValue<double>();
                    break;
                case TypeCode.String:
                    // An empty string is used instead of the parameterless constructor, which
                    // would leave the inner string null and make every conversion on it throw
                    // NullReferenceException.
                    value = new PSIValue<string>("");
                    break;
                case TypeCode.UInt16:
                    value = new PSIValue<ushort>();
                    break;
                case TypeCode.UInt32:
                    value = new PSIValue<uint>();
                    break;
                case TypeCode.Single:
                    value = new PSIValue<float>();
                    break;
                case TypeCode.Char:
                    value = new PSIValue<char>();
                    break;
                case TypeCode.Int64:
                    value = new PSIValue<long>();
                    break;
                case TypeCode.UInt64:
                    value = new PSIValue<ulong>();
                    break;
                case TypeCode.Decimal:
                    value = new PSIValue<decimal>();
                    break;
                case TypeCode.DateTime:
                    value = new PSIValue<DateTime>();
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }

            return value;
        }

        /// <summary>
        /// Converts the value contained in <paramref name="psiVal"/> to that defined by <paramref name="valtype"/>
        /// </summary>
        /// <param name="valtype">The type to convert <paramref name="psiVal"/></param>
        /// <param name="psiVal">The PSIValue to copy and convert</param>
        /// <returns>a copy of <paramref name="psiVal"/> whose value is of type <paramref name="valtype"/></returns>
        public static IPSIValue CreateValueObject(TypeCode valtype, IPSIValue psiVal)
        {
            return CreateValueObject(valtype, psiVal, null);
        }

        /// <summary>
        /// Converts the value contained in <paramref name="psiVal"/> to that defined by <paramref name="valtype"/>
        /// </summary>
        /// <param name="valtype">The type to convert <paramref name="psiVal"/></param>
        /// <param name="psiVal">The PSIValue to copy and convert</param>
        /// <param name="cultureInfo">The culture info to be used when converting from string</param>
        /// <returns>a copy of <paramref name="psiVal"/> whose value is of type <paramref name="valtype"/></returns>
        public static IPSIValue CreateValueObject(TypeCode valtype, IPSIValue psiVal, CultureInfo cultureInfo)
        {
            // The culture matters only when psiVal holds a string.
            return CreateValueObject(valtype, GetInnerValueAsIConvertible(psiVal), cultureInfo);
        }

        /// <summary>
        /// Creates a new PSIValue of the memory effectient <paramref name="valtype"/> and assigns it the value in <paramref name="data"/> by way of IConvertible.
        /// </summary>
        /// <param name="valtype">The type of the new tag value.</param>
        /// <param name="data">The value of the new tag value.</param>
        /// <returns>a PSIValue whose inner value is the value stored in <paramref name="data"/></returns>
        public static IPSIValue CreateValueObject(TypeCode valtype, IConvertible data)
        {
            return CreateValueObject(valtype, data, null);
        }

        /// <summary>
        /// Creates a new PSIValue of the memory effectient <paramref name="valtype"/> and assigns it the value in <paramref name="data"/> by way of IConvertible.
        /// </summary>
        /// <param name="valtype">The type of the new tag value.</param>
        /// <param name="data">The value of the new tag value.</param>
        /// <param name="cultureInfo">The culture info to be used when converting from string</param>
        /// <returns>a PSIValue whose inner value is the value stored in <paramref name="data"/></returns>
        public static IPSIValue CreateValueObject(TypeCode valtype, IConvertible data, CultureInfo cultureInfo)
        {
            // Because floating point values may be sent up as a string we need to check and explicity convert them.
            if (data.GetTypeCode() == TypeCode.String && valtype != TypeCode.String)
            {
                bool boolData;
                // Char and DateTime are parsed by the string overload with cultureInfo as
                // provider. A Char needs exactly one character, and a DateTime is parsed as date
                // text.
                if (valtype == TypeCode.Char || valtype == TypeCode.DateTime)
                {
                    return CreateValueObject(valtype, data.ToString(cultureInfo), (IFormatProvider)cultureInfo);
                }
                else if (valtype == TypeCode.Boolean && bool.TryParse(data.ToString(cultureInfo), out boolData))
                {
                    data = (IConvertible)boolData;
                }
                else if (valtype == TypeCode.Int64 || valtype == TypeCode.UInt64 || valtype == TypeCode.Decimal)
                {
                    // Parsed as decimal rather than double to keep precision: through double,
                    // 9007199254740993 would become 9007199254740992. The styles allow group
                    // separators and exponents. For example, "1,234.5" under en-US gives 1234.5,
                    // which ToInt64 then rounds to 1234, and "1.5E3" gives 1500.
                    data = (IConvertible)decimal.Parse(data.ToString(cultureInfo), NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo);
                }
                else
                {
                    // Every other numeric or Boolean target goes through double. So "2.5" for
                    // Int32 becomes 2, and "300" for Byte throws OverflowException.
                    data = (IConvertible)data.ToDouble((IFormatProvider)cultureInfo);
                }
            }

            IPSIValue psiVal = null;

            // By this point string input for a non-string target is already converted, so the null
            // provider here affects only a String target.
            switch (valtype)
            {
                case TypeCode.SByte:
                    psiVal = new PSIValue<sbyte>(data.ToSByte(null));
                    break;
                case TypeCode.Byte:
                    psiVal = new PSIValue<byte>(data.ToByte(null));
                    break;
                case TypeCode.Boolean:
                    psiVal = new PSIValue<bool>(data.ToBoolean(null));
                    break;
                case TypeCode.Int16:
                    psiVal = new PSIValue<short>(data.ToInt16(null));
                    break;
                case TypeCode.Int32:
                    psiVal = new PSIValue<int>(data.ToInt32(null));
                    break;
                case TypeCode.Double:
                    psiVal = new PSIValue<double>(data.ToDouble(null));
                    break;
                case TypeCode.String:
                    // cultureInfo is not applied here: a double 1.5 becomes "1,5" when the current
                    // culture uses a comma.
                    psiVal = new PSIValue<string>(data.ToString(null));
                    break;
                case TypeCode.UInt16:
                    psiVal = new PSIValue<ushort>(data.ToUInt16(null));
                    break;
                case TypeCode.UInt32:
                    psiVal = new PSIValue<uint>(data.ToUInt32(null));
                    break;
                case TypeCode.Single:
                    psiVal = new PSIValue<float>(data.ToSingle(null));
                    break;
                case TypeCode.Char:
                    // From a number, only integer types convert. Single, Double, Decimal and
                    // Boolean sources throw InvalidCastException.
                    psiVal = new PSIValue<char>(data.ToChar(null));
                    break;
                case TypeCode.Int64:
                    psiVal = new PSIValue<long>(data.ToInt64(null));
                    break;
                case TypeCode.UInt64:
                    psiVal = new PSIValue<ulong>(data.ToUInt64(null));
                    break;
                case TypeCode.Decimal:
                    psiVal = new PSIValue<decimal>(data.ToDecimal(null));
                    break;
                case TypeCode.DateTime:
                    // Only a DateTime source converts; numbers and Boolean throw
                    // InvalidCastException.
                    psiVal = new PSIValue<DateTime>(data.ToDateTime(null));
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }

            return psiVal;
        }

        /// <summary>
        /// Assigns the <paramref name="stringValue"/> to an PSIValue of type <paramref name="type"/>.
        /// </summary>
        /// <param name="type">The type for the new tag value.</param>
        /// <param name="stringValue">The string value of the new tag value.</param>
        /// <param name="formatProvider">The System.IFormatProvider to use when converting the value to a string.</param>
        /// <returns>A PSIValue that represent the string value in the selected type.</returns>
        public static IPSIValue CreateValueObject(TypeCode type, string stringValue, IFormatProvider formatProvider)
        {
            IPSIValue psiVal = null;

            // Parses with formatProvider directly, with no double step, so the rules are stricter
            // than in the IConvertible overload: "2.5" for Int32 and "1" for Boolean throw
            // FormatException. A null stringValue throws NullReferenceException for every target
            // except String, where the constructor throws ArgumentNullException.
            switch (type)
            {
                case TypeCode.SByte:
                    psiVal = new PSIValue<sbyte>(((IConvertible)stringValue).ToSByte(formatProvider));
                    break;
                case TypeCode.Byte:
                    psiVal = new PSIValue<byte>(((IConvertible)stringValue).ToByte(formatProvider));
                    break;
                case TypeCode.Boolean:
                    psiVal = new PSIValue<bool>(((IConvertible)stringValue).ToBoolean(formatProvider));
                    break;
                case TypeCode.Int16:
                    psiVal = new PSIValue<short>(((IConvertible)stringValue).ToInt16(formatProvider));
                    break;
                case TypeCode.Int32:
                    psiVal = new PSIValue<int>(((IConvertible)stringValue).ToInt32(formatProvider));
                    break;
                case TypeCode.Double:
                    psiVal = new PSIValue<double>(((IConvertible)stringValue).ToDouble(formatProvider));
                    break;
                case TypeCode.String:
                    psiVal = new PSIValue<string>(stringValue);
                    break;
                case TypeCode.UInt16:
                    psiVal = new PSIValue<ushort>(((IConvertible)stringValue).ToUInt16(formatProvider));
                    break;
                case TypeCode.UInt32:
                    psiVal = new PSIValue<uint>(((IConvertible)stringValue).ToUInt32(formatProvider));
                    break;
                case TypeCode.Single:
                    psiVal = new PSIValue<float>(((IConvertible)stringValue).ToSingle(formatProvider));
                    break;
                case TypeCode.Char:
                    psiVal = new PSIValue<char>(((IConvertible)stringValue).ToChar(formatProvider));
                    break;
                case TypeCode.Int64:
                    psiVal = new PSIValue<long>(((IConvertible)stringValue).ToInt64(formatProvider));
                    break;
                case TypeCode.UInt64:
                    psiVal = new PSIValue<ulong>(((IConvertible)stringValue).ToUInt64(formatProvider));
                    break;
                case TypeCode.Decimal:
                    psiVal = new PSIValue<decimal>(((IConvertible)stringValue).ToDecimal(formatProvider));
                    break;
                case TypeCode.DateTime:
                    psiVal = new PSIValue<DateTime>(((IConvertible)stringValue).ToDateTime(formatProvider));
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }

            return psiVal;
        }

        /// <summary>
        /// Assigns the byte[] to an PSIValue of type <paramref name="valtype"/>.
        /// </summary>
        /// <param name="valtype">The type for the new tag value.</param>
        /// <param name="Data">The byte[] to be converted to a value.</param>
        /// <returns>A PSIValue that represent the array of data in the selected type.</returns>
        public static IPSIValue CreateValueObject(TypeCode valtype, byte[] Data)
        {
            IPSIValue psiVal = null;

            // Reads from offset 0 in the machine's byte order, as BitConverter does, and ignores
            // bytes past the value. An array that is too short throws: IndexOutOfRangeException
            // for an empty array with SByte or Byte, and an ArgumentException type from
            // BitConverter otherwise.
            switch (valtype)
            {
                case TypeCode.SByte:
                    psiVal = new PSIValue<sbyte>((sbyte)Data[0]);
                    break;
                case TypeCode.Byte:
                    psiVal = new PSIValue<byte>(Data[0]);
                    break;
                case TypeCode.Boolean:
                    // Any non-zero first byte reads as true.
                    psiVal = new PSIValue<bool>(BitConverter.ToBoolean(Data, 0));
                    break;
                case TypeCode.Int16:
                    psiVal = new PSIValue<short>(BitConverter.ToInt16(Data, 0));
                    break;
                case TypeCode.Int32:
                    psiVal = new PSIValue<int>(BitConverter.ToInt32(Data, 0));
                    break;
                case TypeCode.Double:
                    psiVal = new PSIValue<double>(BitConverter.ToDouble(Data, 0));
                    break;
                case TypeCode.String:
                    // The whole array is decoded, with no length prefix.
                    psiVal = new PSIValue<string>(IPSIValue.unicodeEncoder.GetString(Data));
                    break;
                case TypeCode.UInt16:
                    psiVal = new PSIValue<ushort>(BitConverter.ToUInt16(Data, 0));
                    break;
                case TypeCode.UInt32:
                    psiVal = new PSIValue<uint>(BitConverter.ToUInt32(Data, 0));
                    break;
                case TypeCode.Single:
                    psiVal = new PSIValue<float>(BitConverter.ToSingle(Data, 0));
                    break;
                case TypeCode.Char:
                    // Two bytes, read as one UTF-16 code unit.
                    psiVal = new PSIValue<char>(BitConverter.ToChar(Data, 0));
                    break;
                case TypeCode.Int64:
                    psiVal = new PSIValue<long>(BitConverter.ToInt64(Data, 0));
                    break;
                case TypeCode.UInt64:
                    psiVal = new PSIValue<ulong>(BitConverter.ToUInt64(Data, 0));
                    break;
                case TypeCode.Decimal:
                    // Needs 16 bytes, read as four Int32s in decimal.GetBits order. The first
                    // three are the low, middle and high words of the 96-bit integer; the fourth
                    // holds the flags, with the scale in bits 16 to 23 and the sign in bit 31. For
                    // example, low 15, middle 0, high 0 and flags 0x00010000 give 1.5. Invalid
                    // flags make the decimal constructor throw ArgumentException.
                    var argsInt32 = new int[4];
                    var index = 0;

                    for (var i = 0; i < 4; i++)
                    {
                        argsInt32[i] = BitConverter.ToInt32(Data, index);
                        index += 4;
                    }

                    psiVal = new PSIValue<decimal>(new decimal(argsInt32));
                    break;
                case TypeCode.DateTime:
                    // This type is stored in memory with the FromBinary() type which
                    // is the (ulong) currnet time.
                    var savedLong = BitConverter.ToInt64(Data, 0);
                    // Restores the ticks and Kind packed by ToBinary, as DeserializePSIValue does.
                    psiVal = new PSIValue<DateTime>(DateTime.FromBinary(savedLong));
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }

            return psiVal;
        }

        public static IConvertible GetInnerValueAsIConvertible(IPSIValue psiVal)
        {
            IConvertible data = null;

            // Each cast holds only when psiVal is a PSIValue of the matching T. Any other
            // IPSIValue reporting the same TypeCode throws InvalidCastException, and a null psiVal
            // throws NullReferenceException.
            switch (psiVal.GetTypeCode())
            {
                case TypeCode.SByte:
                    data = ((PSIValue<sbyte>)psiVal).InnerValue;
                    break;
                case TypeCode.Byte:
                    data = ((PSIValue<byte>)psiVal).InnerValue;
                    break;
                case TypeCode.Boolean:
                    data = ((PSIValue<bool>)psiVal).InnerValue;
                    break;
                case TypeCode.Int16:
                    data = ((PSIValue<short>)psiVal).InnerValue;
                    break;
                case TypeCode.Int32:
                    data = ((PSIValue<int>)psiVal).InnerValue;
                    break;
                case TypeCode.Double:
                    data = ((PSIValue<double>)psiVal).InnerValue;
                    break;
                case TypeCode.String:
                    data = ((PSIValue<string>)psiVal).InnerValue;
                    break;
                case TypeCode.UInt16:
                    data = ((PSIValue<ushort>)psiVal).InnerValue;
                    break;
                case TypeCode.UInt32:
                    data = ((PSIValue<uint>)psiVal).InnerValue;
                    break;
                case TypeCode.Single:
                    data = ((PSIValue<float>)psiVal).InnerValue;
                    break;
                case TypeCode.Char:
                    data = ((PSIValue<char>)psiVal).InnerValue;
                    break;
                case TypeCode.Int64:
                    data = ((PSIValue<long>)psiVal).InnerValue;
                    break;
                case TypeCode.UInt64:
                    data = ((PSIValue<ulong>)psiVal).InnerValue;
                    break;
                case TypeCode.Decimal:
                    data = ((PSIValue<decimal>)psiVal).InnerValue;
                    break;
                case TypeCode.DateTime:
                    data = ((PSIValue<DateTime>)psiVal).InnerValue;
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }

            return data;
        }

        /// <summary>
        /// Returns the inner value as a string using an System.IFormatProvider. The string output can be formatted.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="formatProvider">An System.IFormatProvider that provides culture-specific formatting information.</param>
        /// <returns>A new string representation of the inner value.</returns>
        public override string ToString(string format, IFormatProvider formatProvider)
        {
            // We need to handle Convertible which is not a Formattable.
            var convertible = (IConvertible)valueData;
            // Char has no IFormattable, so format is ignored for it.
            if (TypeInformation == TypeCode.Char)
            {
                return convertible.ToString(formatProvider);
            }

            // These types keep their own formatting: long, ulong and decimal would lose digits
            // through double, and DateTime cannot convert to double at all.
            if (TypeInformation == TypeCode.DateTime || TypeInformation == TypeCode.Decimal ||
                TypeInformation == TypeCode.Int64 || TypeInformation == TypeCode.UInt64)
            {
                return ((IFormattable)valueData).ToString(format, formatProvider);
            }

            if (TypeInformation != TypeCode.String)
            {
                // Perform an explicit convert to ensure both conversions use the formatProvider.
                convertible = convertible.ToDouble(formatProvider);
                // Other numbers and Boolean are formatted as double. A format only integers
                // accept, such as "X", therefore throws FormatException, and a Boolean prints as 1
                // or 0. A float shows its widened double digits: 0.1f gives 0.100000001490116 with
                // "G15".
                return ((IFormattable)convertible).ToString(format, formatProvider);
            }

            // A string ignores both format and formatProvider.
            return convertible.ToString();
        }

        #endregion
    }
}
