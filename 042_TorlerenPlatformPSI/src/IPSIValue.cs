using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// The base of every typed PSI value: a scalar <see cref="PSIValue{T}"/> or a one-dimensional
    /// <see cref="PSIValueArray{T}"/>. The statics create, parse, serialize and size values of any
    /// supported type; a serialized value starts with its type code (0 for no value) and its array
    /// flag, so that it can be read back without knowing its type.
    /// </summary>
    [Serializable]
    public abstract class IPSIValue : IConvertible, IFormattable
    {
        /// <summary>
        /// Little-endian UTF-16 without a byte order mark, throwing on invalid bytes: the text of
        /// a string value held as raw bytes.
        /// </summary>
        /// <summary>
        /// The culture for text that is stored rather than shown, such as numbers in definitions.
        /// </summary>
        public static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

        internal static readonly UnicodeEncoding unicodeEncoder = new UnicodeEncoding(false, true);

        #region Instance members

        public abstract TypeCode TypeInformation { get; }

        public abstract bool IsArray { get; }

        public abstract int ArraySize { get; }

        public abstract double GetAsDouble(int index);
        public abstract int GetAsInt32(int index);
        public abstract float GetAsSingle(int index);
        public abstract string GetAsString(int index);
        public abstract string GetAsString(int index, CultureInfo cultureInfo);
        public abstract bool GetAsBoolean(int index);
        public abstract sbyte GetAsSByte(int index);
        public abstract byte GetAsByte(int index);
        public abstract uint GetAsUInt32(int index);
        public abstract char GetAsChar(int index);
        public abstract ushort GetAsUInt16(int index);
        public abstract short GetAsInt16(int index);
        public abstract ulong GetAsUInt64(int index);
        public abstract long GetAsInt64(int index);
        public abstract decimal GetAsDecimal(int index);
        public abstract DateTime GetAsDateTime(int index);
        public abstract IConvertible GetAsIConvertible(int index);
        public abstract IConvertible[] GetAsArray();

        /// <summary>
        /// Writes the value alone, without its type; returns the number of bytes written.
        /// </summary>
        public abstract int Serialize(BinaryWriter bw);

        /// <summary>
        /// The number of bytes that <see cref="Serialize(BinaryWriter)"/> writes.
        /// </summary>
        public abstract int Size();

        /// <summary>
        /// True when this value differs from <paramref name="compareTo"/> by more than
        /// <paramref name="differentBy"/>.
        /// </summary>
        public abstract bool DifferenceCompare(IPSIValue compareTo, double differentBy);

        public abstract string ToString(CultureInfo cultureInfo);

        /// <summary>
        /// The value as raw bytes, in the form that PSIValue.CreateValueObject(TypeCode, byte[])
        /// and PSIValueArray.CreateArray(TypeCode, byte[]) read back: each element in its
        /// BitConverter form (a decimal as its four bits words, a DateTime as ToBinary), a string
        /// as UTF-16; a string array starts with the element count and gives each string's byte
        /// length before its bytes.
        /// </summary>
        public byte[] GetAsBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                if (IsArray && TypeInformation == TypeCode.String)
                {
                    bw.Write(ArraySize);
                }
                for (int i = 0; i < ArraySize; i++)
                {
                    IConvertible element = GetAsIConvertible(i);
                    switch (TypeInformation)
                    {
                        case TypeCode.SByte: bw.Write(element.ToSByte(null)); break;
                        case TypeCode.Byte: bw.Write(element.ToByte(null)); break;
                        case TypeCode.Boolean: bw.Write(element.ToBoolean(null)); break;
                        case TypeCode.Int16: bw.Write(element.ToInt16(null)); break;
                        case TypeCode.UInt16: bw.Write(element.ToUInt16(null)); break;
                        case TypeCode.Int32: bw.Write(element.ToInt32(null)); break;
                        case TypeCode.UInt32: bw.Write(element.ToUInt32(null)); break;
                        case TypeCode.Int64: bw.Write(element.ToInt64(null)); break;
                        case TypeCode.UInt64: bw.Write(element.ToUInt64(null)); break;
                        case TypeCode.Single: bw.Write(element.ToSingle(null)); break;
                        case TypeCode.Double: bw.Write(element.ToDouble(null)); break;
                        case TypeCode.Char: bw.Write(BitConverter.GetBytes(element.ToChar(null))); break;
                        case TypeCode.DateTime: bw.Write(element.ToDateTime(null).ToBinary()); break;
                        case TypeCode.Decimal:
                            foreach (int bits in decimal.GetBits(element.ToDecimal(null)))
                            {
                                bw.Write(bits);
                            }
                            break;
                        case TypeCode.String:
                            byte[] text = unicodeEncoder.GetBytes(element.ToString(null));
                            if (IsArray)
                            {
                                bw.Write(text.Length);
                            }
                            bw.Write(text);
                            break;
                        default:
                            throw new InvalidOperationException("Undefined Value Type");
                    }
                }
                bw.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A scalar gives its value converted with the provider; an array gives its elements
        /// separated by commas.
        /// </summary>
        public virtual string ToString(IFormatProvider provider)
        {
            if (IsArray)
            {
                return ToString(provider as CultureInfo);
            }
            return GetAsIConvertible(0).ToString(provider);
        }

        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            return ToString(formatProvider);
        }

        #endregion

        #region IConvertible

        public abstract TypeCode GetTypeCode();
        public abstract bool ToBoolean(IFormatProvider provider);
        public abstract byte ToByte(IFormatProvider provider);
        public abstract sbyte ToSByte(IFormatProvider provider);
        public abstract short ToInt16(IFormatProvider provider);
        public abstract ushort ToUInt16(IFormatProvider provider);
        public abstract int ToInt32(IFormatProvider provider);
        public abstract uint ToUInt32(IFormatProvider provider);
        public abstract float ToSingle(IFormatProvider provider);
        public abstract double ToDouble(IFormatProvider provider);
        public abstract decimal ToDecimal(IFormatProvider provider);
        public abstract DateTime ToDateTime(IFormatProvider provider);
        public abstract object ToType(Type conversionType, IFormatProvider provider);

        public virtual char ToChar(IFormatProvider provider)
        {
            return ScalarValue().ToChar(provider);
        }

        public virtual long ToInt64(IFormatProvider provider)
        {
            return ScalarValue().ToInt64(provider);
        }

        public virtual ulong ToUInt64(IFormatProvider provider)
        {
            return ScalarValue().ToUInt64(provider);
        }

        /// <summary>
        /// An array has no single value, so it converts to no basic type.
        /// </summary>
        private IConvertible ScalarValue()
        {
            if (IsArray)
            {
                throw new InvalidCastException("Array value cannot be cast to basic type");
            }
            return GetAsIConvertible(0);
        }

        #endregion

        #region Statics

        /// <summary>
        /// Two values are equal when both are null or when they hold equal data of one type.
        /// </summary>
        public static bool operator ==(IPSIValue left, IPSIValue right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            return !ReferenceEquals(left, null) && left.Equals(right);
        }

        public static bool operator !=(IPSIValue left, IPSIValue right)
        {
            return !(left == right);
        }

        public static explicit operator int(IPSIValue value)
        {
            return value.ToInt32(null);
        }

        /// <summary>
        /// The text of the value (the elements separated by commas for an array); null for null.
        /// </summary>
        public static explicit operator string(IPSIValue value)
        {
            return ReferenceEquals(value, null) ? null : value.ToString();
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Writes the type code (one byte, 0 for a null value), the array flag and the value.
        /// </summary>
        public static int SerializePSIValue(BinaryWriter bw, IPSIValue value)
        {
            if (value == null)
            {
                bw.Write((byte)TypeCode.Empty);
                bw.Write(false);
                return 2;
            }
            bw.Write((byte)value.TypeInformation);
            bw.Write(value.IsArray);
            return 2 + value.Serialize(bw);
        }

        /// <summary>
        /// Reads what <see cref="SerializePSIValue"/> wrote; returns the number of bytes read.
        /// </summary>
        public static int DeserializePSIValue(BinaryReader br, out IPSIValue value)
        {
            TypeCode typeCode = (TypeCode)br.ReadByte();
            bool isArray = br.ReadBoolean();
            if (typeCode == TypeCode.Empty)
            {
                value = null;
                return 2;
            }
            if (isArray)
            {
                return 2 + PSIValueArray<int>.DeserializePSIValue(br, typeCode, out value);
            }
            return 2 + PSIValue<int>.DeserializePSIValue(br, typeCode, out value);
        }

        /// <summary>
        /// The number of bytes that <see cref="SerializePSIValue"/> writes for the value.
        /// </summary>
        public static int Size(IPSIValue value)
        {
            return 2 + (value == null ? 0 : value.Size());
        }

        public static IPSIValue CreatePSIValue(TypeCode valtype)
        {
            return PSIValue<int>.CreateValueObject(valtype);
        }

        public static IPSIValue CreatePSIValue(TypeCode valtype, IConvertible data)
        {
            return PSIValue<int>.CreateValueObject(valtype, data);
        }

        public static IPSIValue CreatePSIValue(TypeCode valtype, IConvertible data, CultureInfo cultureInfo)
        {
            return PSIValue<int>.CreateValueObject(valtype, data, cultureInfo);
        }

        public static IPSIValue CreatePSIValue(TypeCode valtype, IPSIValue psiVal)
        {
            return PSIValue<int>.CreateValueObject(valtype, psiVal);
        }

        public static IPSIValue CreatePSIValue(TypeCode valtype, IPSIValue psiVal, CultureInfo cultureInfo)
        {
            return PSIValue<int>.CreateValueObject(valtype, psiVal, cultureInfo);
        }

        /// <summary>
        /// Parses text as a value of the given type.
        /// </summary>
        public static IPSIValue ParsePSIValue(TypeCode type, string stringValue, IFormatProvider formatProvider)
        {
            return PSIValue<int>.CreateValueObject(type, stringValue, formatProvider);
        }

        public static IPSIValue CreatePSIValueArray(TypeCode valtype, int arraySize)
        {
            return PSIValueArray<int>.CreateArray(valtype, arraySize);
        }

        public static IPSIValue CreatePSIValueArray(TypeCode valtype, int arraySize, IConvertible data)
        {
            return PSIValueArray<int>.CreateArray(valtype, arraySize, data);
        }

        public static IPSIValue CreatePSIValueArray(TypeCode valtype, IPSIValue psiVal)
        {
            return PSIValueArray<int>.CreateArray(valtype, psiVal);
        }

        public static IPSIValue CreatePSIValueArray(TypeCode valtype, IPSIValue psiVal, CultureInfo cultureInfo)
        {
            return PSIValueArray<int>.CreateArray(valtype, psiVal, cultureInfo);
        }

        public static IPSIValue CreatePSIValueArray(TypeCode valtype, IConvertible[] data)
        {
            return PSIValueArray<int>.CreateArray(valtype, data);
        }

        /// <summary>
        /// A copy of <paramref name="destPSIValue"/> with the element at the single index set
        /// from <paramref name="sourcePSIValue"/>.
        /// </summary>
        public static IPSIValue CreatePSIValueArray(IPSIValue destPSIValue, int[] index, IPSIValue sourcePSIValue)
        {
            return PSIValueArray<int>.CreateArray(destPSIValue, index, sourcePSIValue, null);
        }

        public static IPSIValue CreatePSIValueArray(IPSIValue destPSIValue, int[] index, IPSIValue sourcePSIValue, CultureInfo cultureInfo)
        {
            return PSIValueArray<int>.CreateArray(destPSIValue, index, sourcePSIValue, cultureInfo);
        }

        #endregion
    }
}
