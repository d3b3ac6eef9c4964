using System;
using System.IO;
using System.Text;
using System.Globalization;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
    [Serializable]
    public sealed partial class PSIValueArray<T> : IPSIValue, IComparable<PSIValueArray<T>>, IEquatable<PSIValueArray<T>>
        where T : IConvertible, IComparable<T>
    {
        // Internal representation of the value, which can only be 1 dimensional array
        readonly T[] valueData;

        /// <summary>
        /// Create a value object with the specified size
        /// </summary>
        /// <param name="arraySize"> Size of the value object</param>
        public PSIValueArray(int arraySize)
        {
            if (arraySize <= 0) { 
                throw new ArgumentException("Array size cannot be zero or less than zero"); 
            }
            valueData = new T[arraySize];
            // Elements are already default after allocation. For String they stay null, which is
            // why CreateArray fills string arrays with "" instead of calling this constructor.
            valueData.Initialize();
        }

        /// <summary>
        /// Create a value object as a copy of a given 1 dimensional array
        /// </summary>
        /// <param name="newValue"> 1 dimensional array containing data to build the object from</param>
        public PSIValueArray(T[] newValue)
        {
            if (newValue.Rank > 1) { throw new ArgumentNullException("More than 1 dimensions are not supported"); }

            for (int i = 0; i < newValue.GetLength(0); i++) {
                // The null check matters only for reference element types such as String;
                // value-type elements can never be null.
                if (newValue[i] == null) { throw new ArgumentException("One or more elements in the array are null"); }
            }
            // The data is copied, so the caller keeps no reference to the stored array.
            valueData = new T[newValue.Length];
            Array.Copy(newValue, valueData, newValue.Length);
        }

        /// <summary>
        /// Create a Value object as a copy of a given Value Array object
        /// </summary>
        /// <param name="psVal"> Value Array object to copy from</param>
        public PSIValueArray(PSIValueArray<T> psVal)
        {
            // This is a copy, so the new value and psVal never share storage and an element update
            // on one leaves the other unchanged.
            valueData = new T[psVal.valueData.Length];
            Array.Copy(psVal.valueData, valueData, psVal.valueData.Length);
        }

        /// <summary>
        /// Creates a specified index in a Value array object and assigns a value of the index
        /// </summary>
        /// <param name="psVal">Source Value Array object</param>
        /// <param name="index">Index of the element in the source to modify</param>
        /// <param name="data">Value to assign the modified element</param>
        public PSIValueArray(PSIValueArray<T> psVal, int index, T data)
            : this(psVal)
        {
            if (data == null) { throw new ArgumentNullException(); }
            // The copy is made before the assignment, so psVal itself is never modified. An index
            // out of range throws IndexOutOfRangeException.
            valueData[index] = data;
        }

        /// <summary>
        /// Creates a Value Array object of a given size, initializing all elements to the given data
        /// </summary>
        /// <param name="arraySize">Size of the Value Array in elements.</param>
        /// <param name="data">Value that all elements should be set to</param>
        public PSIValueArray(int arraySize, T data)
        {
            if (data == null) { throw new ArgumentNullException(); }
            if (arraySize <= 0) { throw new ArgumentException("Array size cannot be zero or less than zero"); }
            valueData = new T[arraySize];
            // The bound reads ArraySize, which relies on valueData being allocated on the line
            // above.
            for (int i = 0, length = ArraySize; i < length; ++i) {
                valueData[i] = data;
            }
        }
        /// <summary>
        /// Returns the size of the Value array in Elements
        /// </summary>
        public override int ArraySize
        {
            get { return (valueData.GetLength(0)); }
        }

        /// <summary>
        /// Returns the Type Code of the Value array
        /// </summary>
        public override TypeCode TypeInformation
        {
            // The type code comes from T and not from the data, so every instance of the same T
            // reports the same code.
            get { return Type.GetTypeCode(typeof(T)); }
        }

        /// <summary>
        /// Indicates that the value is an array
        /// </summary>
        public override Boolean IsArray
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the internal value of the Value array object
        /// </summary>
        public T[] InnerValue
        {
            // This returns the live array: the field is readonly but its elements are not, so
            // writes through this property change the object and its hash code.
            get { return valueData; }
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Double and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Double value at the index of the Value Array</returns>
        public override Double GetAsDouble(Int32 index)
        {
            // A null provider means the current culture is used when a String element has to be
            // parsed.
            return (valueData[index].ToDouble(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Int32 and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Int32 value at the index of the Value Array</returns>
        public override Int32 GetAsInt32(Int32 index)
        {
            return (valueData[index].ToInt32(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Single and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Single value at the index of the Value Array</returns>
        public override Single GetAsSingle(Int32 index)
        {
            return (valueData[index].ToSingle(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a String and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The String value at the index of the Value Array</returns>
        public override String GetAsString(Int32 index)
        {
            return (this.GetAsString(index, null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a String and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <param name="cultureInfo">Provides the culture-specific conversions</param>
        /// <returns>The String value at the index of the Value Array</returns>
        public override String GetAsString(Int32 index, CultureInfo cultureInfo)
        {
            IConvertible data = valueData[index];
            // Every non-string element is formatted through Double. Example: Boolean true gives
            // "1", and an Int64 above 2^53 loses low digits. A DateTime element throws, because
            // DateTime does not convert to Double.
            if (this.TypeInformation != TypeCode.String) { data = data.ToDouble(null); }
            return (data.ToString(cultureInfo));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Boolean and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Boolean value at the index of the Value Array</returns>
        public override Boolean GetAsBoolean(Int32 index)
        {
            return (valueData[index].ToBoolean(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a SByte and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The SByte value at the index of the Value Array</returns>
        public override sbyte GetAsSByte(Int32 index)
        {
            return (valueData[index].ToSByte(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Byte and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Byte value at the index of the Value Array</returns>
        public override byte GetAsByte(Int32 index)
        {
            return (valueData[index].ToByte(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a UInt32 and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The UInt32 value at the index of the Value Array</returns>
        public override UInt32 GetAsUInt32(Int32 index)
        {
            return (valueData[index].ToUInt32(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Char and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Char value at the index of the Value Array</returns>
        public override char GetAsChar(int index)
        {
            return (valueData[index].ToChar(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a UInt16 and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The UInt16 value at the index of the Value Array</returns>
        public override ushort GetAsUInt16(int index)
        {
            return (valueData[index].ToUInt16(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Int16 and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Int16 value at the index of the Value Array</returns>
        public override short GetAsInt16(int index)
        {
            return (valueData[index].ToInt16(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a UInt64 and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The UInt64 value at the index of the Value Array</returns>
        public override ulong GetAsUInt64(int index)
        {
            return (valueData[index].ToUInt64(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Int64 and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Int64 value at the index of the Value Array</returns>
        public override long GetAsInt64(int index)
        {
            return (valueData[index].ToInt64(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a Decimal and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Decimal value at the index of the Value Array</returns>
        public override Decimal GetAsDecimal(Int32 index)
        {
            return (valueData[index].ToDecimal(null));
        }

        /// <summary>
        /// Converts the value at the index of the Value array object to a DateTime and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The DateTime value at the index of the Value Array</returns>
        public override DateTime GetAsDateTime(Int32 index)
        {
            return (valueData[index].ToDateTime(null));
        }        

        /// <summary>
        /// Converts the value at the index of the Value array object to a IConvertible and returns it
        /// </summary>
        /// <param name="index">index of the value to convert</param>
        /// <returns>The Value at the index of the Value Array</returns>
        public override IConvertible GetAsIConvertible(int index)
        {
            return ( valueData[index] );
        }

        /// <summary>
        /// Serializes the object to the format specified.
        /// </summary>
        /// <param name="bw">Binary Writer Object to serialize</param>
        /// <returns>Number of bytes written to the stream</returns>
        public override int Serialize(BinaryWriter bw)
        {
            // The element count is read once, and every case writes exactly that many elements
            // after the length.
            int Length = this.ArraySize;
            // Write the length
            bw.Write(Length);
            Int32 byteCount = 0;

            // Serialize the Value array data to the BinaryWriter stream
            switch (this.TypeInformation)
            {
                case TypeCode.SByte:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToSByte(null));
                    }
                    byteCount = Length * sizeof(SByte);
                    break;
                case TypeCode.Byte:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToByte(null));
                    }
                    byteCount = Length * sizeof(Byte);
                    break;
                case TypeCode.Boolean:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToBoolean(null));
                    }
                    // sizeof(Boolean) is 1, matching the single byte BinaryWriter writes for each
                    // bool.
                    byteCount = Length * sizeof(Boolean);
                    break;
                case TypeCode.Int16:
                    for (Int32 i = 0; i < Length; i++) { 
                        bw.Write(valueData[i].ToInt16(null));
                    }
                    byteCount = Length * sizeof(Int16);
                    break;
                case TypeCode.Int32:
                    for (Int32 i = 0; i < Length; i++) { 
                        bw.Write(valueData[i].ToInt32(null));
                    }
                    byteCount = Length * sizeof(Int32);
                    break;
                case TypeCode.Double:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToDouble(null));
                    }
                    byteCount = Length * sizeof(Double);
                    break;
                case TypeCode.String:
                    {
                        Int32 strByteCount = 0;
                        for (Int32 i = 0; i < Length; i++) {
                            String tmpStr = valueData[i].ToString(null);
                            bw.Write(tmpStr);
                            // The byte count comes from SerializationHelper with UTF-8, the same
                            // measure used by Size and DeserializePSIValue. Changing the encoding
                            // here alone would make the reported sizes disagree.
                            strByteCount += SerializationHelper.GetByteCount(tmpStr, Encoding.UTF8);
                        }
                        byteCount = strByteCount;
                    }
                    break;
                case TypeCode.UInt16:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToUInt16(null));
                    }
                    byteCount = Length * sizeof(UInt16);
                    break;
                case TypeCode.UInt32:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToUInt32(null));
                    }
                    byteCount = Length * sizeof(UInt32);
                    break;
                case TypeCode.Single:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToSingle(null));
                    }
                    byteCount = Length * sizeof(Single);
                    break;
                case TypeCode.Char:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write((ushort)valueData[i].ToChar(null));
                    }
                    byteCount = Length * sizeof(Char);
                    break;
                case TypeCode.Int64:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToInt64(null));
                    }
                    byteCount = Length * sizeof(Int64);
                    break;
                case TypeCode.UInt64:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToUInt64(null));
                    }
                    byteCount = Length * sizeof(UInt64);
                    break;
                case TypeCode.Decimal:
                    for (Int32 i = 0; i < Length; i++) {
                        bw.Write(valueData[i].ToDecimal(null));
                    }
                    // Decimal is written as 16 bytes, and DeserializePSIValue and the byte-array
                    // reader count it the same way.
                    byteCount = Length * 16; // The size of Decimal objects
                    break;
                case TypeCode.DateTime:
                    {
                        for (Int32 i = 0; i < Length; i++)
                        {
                            // ToBinary packs ticks and Kind into 8 bytes, which is why
                            // DeserializePSIValue and Size count 8 bytes per DateTime.
                            bw.Write(valueData[i].ToDateTime(null).ToBinary());
                            byteCount = byteCount + 8;
                        }
                    }
                    break;
                // Only the listed type codes have a wire format; anything else throws before any
                // element is written, but after the length has been written.
                default:
                    throw new InvalidOperationException("Undefined Value TypeInformation");
            }
            // return the number of bytes written
            return 4 + byteCount;
        }

        /// <summary>
        /// Gets the size required to store the Value Array object
        /// </summary>
        /// <returns>size required to store the Value Array object</returns>
        public override Int32 Size()
        {
            Type valueDataType = typeof(T);
            TypeCode TypeInfo = Type.GetTypeCode(valueDataType);
            // The width comes from the TypeManager table indexed by type code. A width of 0 marks
            // types without a fixed element size. Example: with a width of 4, three elements give
            // 4 + 12 = 16.
            TypeInformation typeinfo = TypeManager.SupportedTypeInformation[(int)TypeInfo];
            // Start with 4 as the size of the internal value identifies the data type
            int Length = sizeof(Int32);
            int size = 0;
            if (typeinfo.Width == 0)
            {
                if (TypeInfo == TypeCode.String)
                {
                    // Strings are measured with the same UTF-8 helper as Serialize.
                    foreach (T item in valueData)
                    {
                        size = size + SerializationHelper.GetByteCount(item.ToString(null), Encoding.UTF8);
                    }
                }
                else if (TypeInfo == TypeCode.DateTime)
                {
                    // DateTime is counted at 8 bytes per element, matching the ToBinary form.
                    size = size + (ArraySize * 8);
                }
                else
                {
                    // Other zero-width types have no sizing rule and throw instead of returning a
                    // wrong size.
                    throw new InvalidOperationException(String.Format("Undefined handling of Size() for array of type {0}", TypeInfo.ToString()));
                }
            }
            else
            {
                size = ArraySize * typeinfo.Width;
            }

            // Add in the size of the element data
            Length = Length + size;

            return Length;
        }

        /// <summary>
        /// Compares the two internal values of objects in the Value array and determines whether they equal..
        /// </summary>
        /// <param name="compareTo">Object to compare data with</param>
        /// <param name="differentBy">Precision of the comparison</param>
        /// <returns>True if the internal values are differect by a specified percentage ; otherwise, false</returns>
        public override Boolean DifferenceCompare(IPSIValue compareTo, Double differentBy)
        {
            // Arrays of different length always count as different. Returns true when they differ,
            // not when they are equal.
            if (ArraySize == compareTo.ArraySize)
            {
                // The cast throws InvalidCastException if compareTo has the same length but a
                // different element type.
                PSIValueArray<T> objectInternalValue = (PSIValueArray<T>)compareTo;
                for (int i = 0; i < ArraySize; i++) { 
                    // The threshold is an absolute difference between values converted to Double,
                    // not a percentage. Example: 10.0 and 10.4 with differentBy 0.5 are not
                    // different. Non-numeric string elements throw during the conversion.
                    if (Math.Abs(valueData[i].ToDouble(null) - objectInternalValue.valueData[i].ToDouble(null)) > differentBy) {
                        return true; 
                    }
                } 
                return false;
            }
            else { return true; }
        }

        /// <summary>
        /// Gets a IConvertible 1 dimensional array of the value array.
        /// </summary>
        /// <returns>A IConvertible 1 dimensional of the Value array object</returns>
        public override IConvertible[] GetAsArray()
        {
            // A new array is returned, so replacing its entries does not affect this value.
            // Value-type elements are boxed.
            IConvertible[] returnValue = new IConvertible[ArraySize];
            for (int i = 0; i < ArraySize; i++) { 
                returnValue[i] = valueData[i]; 
            }
            return returnValue;
        }

        /// <summary>
        /// Cast the array to a SByte value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override sbyte ToSByte(IFormatProvider provider)
        {
            // The array exposes the scalar conversion interface but has no single value, so every
            // scalar conversion throws.
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a Double value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override double ToDouble(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a Single value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override float ToSingle(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a Boolean value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override bool ToBoolean(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a Int32 value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override Int32 ToInt32(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a UInt16 value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override ushort ToUInt16(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a Int16 value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override short ToInt16(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a Byte value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override byte ToByte(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Gets the TypeCode of the array elements.
        /// </summary>
        /// <returns>TypeCode of Array</returns>
        public override TypeCode GetTypeCode()
        {
            // This reports the element type, so code that compares type codes treats the array
            // like a scalar of T.
            return System.Type.GetTypeCode(typeof(T));
        }

        /// <summary>
        /// Cast the array to the specified convert type value.
        /// </summary>
        ///<param name="conversionType">The Type representation type in which to convert value</param>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override object ToType(Type conversionType, IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }
        /// <summary>
        ///  Cast the array to a UInt32 value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override uint ToUInt32(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a Decimal value.
        /// </summary>
        /// <param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override decimal ToDecimal(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Cast the array to a DateTime value.
        /// </summary>
        ///<param name="provider">Format provider</param>
        /// <returns>Cast operation cannot be supported hence all instances throw an exception</returns>
        public override DateTime ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException("Array value cannot be cast to basic type");
        }

        /// <summary>
        /// Compares the object with the data value of this object to determine whether they equal
        /// </summary>
        /// <param name="obj">object to compare</param>
        /// <returns>True if they equal; otherwise, false</returns>
        public override Boolean Equals(Object obj)
        {
            PSIValueArray<T> other = obj as PSIValueArray<T>;
            return ((other != null) && Equals(other));
        }

        /// <summary>
        /// Gets the hashcode for the data within the current object
        /// </summary>
        /// <returns>Integer hashcode representing the data</returns>
        public override Int32 GetHashCode()
        {
            Int32 rawValue = 0;
            foreach (T val in valueData)
            {
                // XOR makes the hash independent of order, and equal elements cancel. Example:
                // {1,2} and {2,1} hash alike, and {5,5} hashes to 0.
                rawValue ^= val.GetHashCode();
            }
            return rawValue;
        }

        /// <summary>
        /// Represents the array as a String
        /// </summary>
        /// <returns>String the represents the array</returns>
        public override String ToString()
        {
            return (this.ToString(null));
        }

        /// <summary>
        /// Represents the array as a String
        /// </summary>
        /// <param name="cultureInfo">Provides the culture-specific conversions</param>
        /// <returns>String the represents the array</returns>
        public override String ToString(CultureInfo cultureInfo)
        {
            StringBuilder builder = new StringBuilder();
            for (Int32 i = 0; i < ArraySize; i++) {
                builder.Append(valueData[i].ToString(cultureInfo));
                // The separator goes only between elements. Example: {1,2,3} gives "1,2,3" with no
                // trailing comma. Elements are not quoted.
                if (i + 1 != ArraySize) { builder.Append(','); }
            }
            return (builder.ToString());
        }

        /// <summary>
        /// Deserializes PSIValue object read from the given binary reader .
        /// </summary>
        /// <param name="br">BinaryReader</param>
        /// <param name="valType">TypeCode to deserialize from</param>
        /// <param name="value">The output PSiValue of the deserialized value</param>
        /// <returns>Number of bytes read</returns>
        public static Int32 DeserializePSIValue(BinaryReader br, System.TypeCode valType, out IPSIValue value)
        {
            // The count is read and checked before the switch so that a corrupt length cannot
            // allocate a huge array for any element type.
            Int32 len = br.ReadInt32();
            CheckElementCount(br, len);
            // Start with 4 as the size of the internal value includes the size in the buffer
            Int32 size = 4;
            value = null;
            switch (valType)
            {
                // Read in each data element based on the type of data
                case System.TypeCode.SByte:
                    {
                        SByte[] valueData = new SByte[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadSByte(); 
                        }
                        // The array constructor copies the data just read, and a count of 0
                        // produces an empty array.
                        value = new PSIValueArray<SByte>(valueData);
                        size = size + (len * sizeof(SByte));
                    }
                    break;
                case System.TypeCode.Byte:
                    {
                        Byte[] valueData = new Byte[len];
                        for (Int32 i = 0; i < len; i++) {
                            valueData[i] = br.ReadByte(); 
                        }
                        value = new PSIValueArray<Byte>(valueData);
                        size = size + (len * sizeof(Byte));
                    }
                    break;
                case System.TypeCode.Boolean:
                    {
                        Boolean[] valueData = new Boolean[len];
                        for (Int32 i = 0; i < len; i++) {
                            valueData[i] = br.ReadBoolean(); 
                        }
                        value = new PSIValueArray<Boolean>(valueData);
                        size = size + (len * sizeof(Boolean));
                    }
                    break;
                case System.TypeCode.Int16:
                    {
                        Int16[] valueData = new Int16[len];
                        for (Int32 i = 0; i < len; i++) {
                            valueData[i] = br.ReadInt16(); 
                        }
                        value = new PSIValueArray<Int16>(valueData);
                        size = size + (len * sizeof(Int16));
                    }
                    break;
                case System.TypeCode.Int32:
                    {
                        Int32[] valueData = new Int32[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadInt32(); 
                        }
                        value = new PSIValueArray<Int32>(valueData);
                        size = size + (len * sizeof(Int32));
                    }
                    break;
                case System.TypeCode.Double:
                    {
                        Double[] valueData = new Double[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadDouble(); 
                        }
                        value = new PSIValueArray<Double>(valueData);
                        size = size + (len * sizeof(Double));
                    }
                    break;
                case System.TypeCode.String:
                    {
                        // String requires special handling - the size in the string is in characters so we need to do our own running count of size
                        Int32 strByteCount = 0;
                        String[] valueData = new String[len];
                        for (Int32 i = 0; i < len; i++)
                        {
                            // Read in each element of the array by specifying the length
                            valueData[i] = br.ReadString();
                            // The size is counted in UTF-8 bytes with the same helper Serialize
                            // uses, so both sides report the same total.
                            strByteCount = strByteCount + SerializationHelper.GetByteCount(valueData[i], Encoding.UTF8);
                        }
                        value = new PSIValueArray<String>(valueData);
                        size = size + strByteCount;
                    }
                    break;
                case System.TypeCode.UInt16:
                    {
                        UInt16[] valueData = new UInt16[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadUInt16(); 
                        }
                        value = new PSIValueArray<UInt16>(valueData);
                        size = size + (len * sizeof(UInt16));
                    }
                    break;
                case System.TypeCode.UInt32:
                    {
                        UInt32[] valueData = new UInt32[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadUInt32(); 
                        }
                        value = new PSIValueArray<UInt32>(valueData);
                        size = size + (len * sizeof(UInt32));
                    }
                    break;
                case System.TypeCode.Single:
                    {
                        Single[] valueData = new Single[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadSingle(); 
                        }
                        value = new PSIValueArray<Single>(valueData);
                        size = size + (len * sizeof(Single));
                    }
                    break;
                case System.TypeCode.Char:
                    {
                        Char[] valueData = new Char[len];
                        for (Int32 i = 0; i < len; i++) {
                            valueData[i] = (char)br.ReadUInt16(); 
                        }
                        value = new PSIValueArray<Char>(valueData);
                        size = size + (len * sizeof(Char));
                    }
                    break;
                case System.TypeCode.Int64:
                    {
                        Int64[] valueData = new Int64[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadInt64(); 
                        }
                        value = new PSIValueArray<Int64>(valueData);
                        size = size + (len * sizeof(Int64));
                    }
                    break;
                case System.TypeCode.UInt64:
                    {
                        UInt64[] valueData = new UInt64[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadUInt64(); 
                        }
                        value = new PSIValueArray<UInt64>(valueData);
                        size = size + (len * sizeof(UInt64));
                    }
                    break;
                case System.TypeCode.Decimal:
                    {
                        Decimal[] valueData = new Decimal[len];
                        for (Int32 i = 0; i < len; i++) { 
                            valueData[i] = br.ReadDecimal(); 
                        }
                        value = new PSIValueArray<Decimal>(valueData);
                        size = size + (len * 16);
                    }
                    break;
                case System.TypeCode.DateTime:
                    {
                        System.DateTime[] valueData = new System.DateTime[len];
                        for (Int32 i = 0; i < len; i++)
                        {
                            Int64 dtval = br.ReadInt64();
                            valueData[i] = System.DateTime.FromBinary(dtval);
                        }
                        value = new PSIValueArray<System.DateTime>(valueData);
                        size = size + (len * 8);
                    }
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value TypeInformation");
            }
            // return the number of bytes read
            return size;
        }

        // Every serialized element occupies at least one byte, so the element count
        // cannot exceed the bytes remaining in a seekable stream
        private static void CheckElementCount(BinaryReader br, Int32 len)
        {
            // A negative count would make the array allocation below throw a less specific
            // exception, so it is turned into InvalidDataException here.
            if (len < 0) {
                throw new InvalidDataException("Array length cannot be negative");
            }
            Stream stream = br.BaseStream;
            // Non-seekable streams skip this bound and rely on the reader failing at end of
            // stream. Example: with 10 bytes left, a length of 11 is rejected before any array is
            // allocated.
            if (stream.CanSeek && len > stream.Length - stream.Position) {
                throw new InvalidDataException("Array length exceeds the available data");
            }
        }

        /// <summary>
        /// Creates a Value Array object of the given type and size
        /// </summary>
        /// <param name="valtype">TypeCode to create the Value Array object from</param>
        /// <param name="arraySize">size in elements of the array</param>
        /// <returns>IPSIValue representing the Value Array created</returns>
        public static IPSIValue CreateArray(System.TypeCode valtype, Int32 arraySize)
        {
            IPSIValue value = null;
            // Create the functional object
            switch (valtype) { 
                case System.TypeCode.SByte:
                    value = new PSIValueArray<SByte>(arraySize);
                    break;
                case System.TypeCode.Byte:
                    value = new PSIValueArray<Byte>(arraySize);
                    break;
                case System.TypeCode.Boolean:
                    value = new PSIValueArray<Boolean>(arraySize);
                    break;
                case System.TypeCode.Int16:
                    value = new PSIValueArray<Int16>(arraySize);
                    break;
                case System.TypeCode.Int32:
                    value = new PSIValueArray<Int32>(arraySize);
                    break;
                case System.TypeCode.Double:
                    value = new PSIValueArray<Double>(arraySize);
                    break;
                case System.TypeCode.String:
                    // String arrays are filled with "" so no element is null; members such as
                    // ToString and Serialize call methods on each element.
                    value = new PSIValueArray<String>(arraySize, "");
                    break;
                case System.TypeCode.UInt16:
                    value = new PSIValueArray<UInt16>(arraySize);
                    break;
                case System.TypeCode.UInt32:
                    value = new PSIValueArray<UInt32>(arraySize);
                    break;
                case System.TypeCode.Single:
                    value = new PSIValueArray<Single>(arraySize);
                    break;
                case System.TypeCode.Char:
                    value = new PSIValueArray<Char>(arraySize);
                    break;
                case System.TypeCode.Int64:
                    value = new PSIValueArray<Int64>(arraySize);
                    break;
                case System.TypeCode.UInt64:
                    value = new PSIValueArray<UInt64>(arraySize);
                    break;
                case System.TypeCode.Decimal:
                    value = new PSIValueArray<Decimal>(arraySize);
                    break;
                case System.TypeCode.DateTime:
                    value = new PSIValueArray<System.DateTime>(arraySize);
                    break;
                default:
                    // Unsupported type codes throw instead of returning null.
                    throw new InvalidOperationException("Undefined Value Type");
            }
            return(value);
        }

        /// <summary>
        /// Creates a Value Array object of a given size, specifiying the type of object to create and the data to assign
        /// </summary>
        /// <param name="valtype">TypeCode of the Value Array object to create</param>
        /// <param name="arraySize">Number of elements in the Value Array</param>
        /// <param name="data">Value to assign all elements</param>
        /// <returns>Value Array object creatred</returns>
        public static IPSIValue CreateArray(System.TypeCode valtype, Int32 arraySize, IConvertible data)
        {
            // This passes a null culture, so string parsing in the overload below uses the current
            // culture.
            return (CreateArray(valtype, arraySize, data, null));
        }

        public static IPSIValue CreateArray(System.TypeCode valtype, Int32 arraySize, IConvertible data, CultureInfo cultureInfo)
        {
            // If the data we are given is a String, but the type we want to call is a numeric
            // then convert the string to a double first.
            // The reason for this is that the IConvertible interface does not support conversion
            // to numeric types from Strings (except ToURF16 et al - but that would be silly to use).
            // We could just cast the IConvertible object back to the type we want and assume it will work
            // however that would not be very pretty either
            if (data.GetTypeCode() == TypeCode.String && valtype != TypeCode.String) {
                data = data.ToDouble(cultureInfo);
            }

            IPSIValue value = null;
            switch (valtype)
            {
                // Create the value object of the required type
                case System.TypeCode.SByte:
                    value = new PSIValueArray<SByte>(arraySize, data.ToSByte(null));
                    break;
                case System.TypeCode.Byte:
                    value = new PSIValueArray<Byte>(arraySize, data.ToByte(null));
                    break;
                case System.TypeCode.Boolean:
                    value = new PSIValueArray<Boolean>(arraySize, data.ToBoolean(null));
                    break;
                case System.TypeCode.Int16:
                    value = new PSIValueArray<Int16>(arraySize, data.ToInt16(null));
                    break;
                case System.TypeCode.Int32:
                    value = new PSIValueArray<Int32>(arraySize, data.ToInt32(null));
                    break;
                case System.TypeCode.Double:
                    value = new PSIValueArray<Double>(arraySize, data.ToDouble(null));
                    break;
                case System.TypeCode.String:
                    value = new PSIValueArray<String>(arraySize, data.ToString(null));
                    break;
                case System.TypeCode.UInt16:
                    value = new PSIValueArray<UInt16>(arraySize, data.ToUInt16(null));
                    break;
                case System.TypeCode.UInt32:
                    value = new PSIValueArray<UInt32>(arraySize, data.ToUInt32(null));
                    break;
                case System.TypeCode.Single:
                    value = new PSIValueArray<Single>(arraySize, data.ToSingle(null));
                    break;
                case System.TypeCode.Char:
                    value = new PSIValueArray<Char>(arraySize, data.ToChar(null));
                    break;
                case System.TypeCode.Int64:
                    value = new PSIValueArray<Int64>(arraySize, data.ToInt64(null));
                    break;
                case System.TypeCode.UInt64:
                    value = new PSIValueArray<UInt64>(arraySize, data.ToUInt64(null));
                    break;
                case System.TypeCode.Decimal:
                    value = new PSIValueArray<Decimal>(arraySize, data.ToDecimal(null));
                    break;
                case System.TypeCode.DateTime:
                    value = new PSIValueArray<System.DateTime>(arraySize, data.ToDateTime(null));
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }
            return(value);
        }

        /// <summary>
        /// Creates a Value Array from a PSIValue object - converts the PSIValue object to a value Array 
        /// based on the new type specified.
        /// </summary>
        /// <param name="valtype">TypeCode to create the Value Array object from</param>
        /// <param name="psiVal">Value used to populate the Value Array Object</param>
        /// <returns>Returns the value Array object created</returns>
        public static IPSIValue CreateArray(System.TypeCode valtype, IPSIValue psiVal)
        {
            // With no culture given, string parsing falls back to the current culture in the
            // conversions used below.
            return (CreateArray(valtype, psiVal, null));
        }

        public static IPSIValue CreateArray(System.TypeCode valtype, IPSIValue psiVal, CultureInfo cultureInfo)
        {
            // A scalar becomes a one-element array of the requested type.
            if (!psiVal.IsArray) {
                // if it is not an array, convert it to an Value array object of the given type
                return( CreateArray(valtype, 1, PSIValue<Int32>.GetInnerValueAsIConvertible(psiVal), cultureInfo) );
            } else {
                // When the types differ, each element is converted through IConvertible. The Int32
                // type argument only selects where the static method lives and has no effect on
                // the result.
                if (valtype != psiVal.TypeInformation) {
                    // if the input types are different then convert
                    return (PSIValueArray<Int32>.CreateArray(valtype, psiVal.GetAsArray(), cultureInfo));
                } else {
                    // Create a copy of the value object
                    IPSIValue value = null;
                    // When the types match, the copy constructor is used, so the result never
                    // shares storage with psiVal. The cast throws if the runtime element type does
                    // not match the reported type code.
                    switch (valtype)
                    {
                        case System.TypeCode.SByte:
                            value = new PSIValueArray<SByte>((PSIValueArray<SByte>)psiVal);
                            break;
                        case System.TypeCode.Byte:
                            value = new PSIValueArray<Byte>((PSIValueArray<Byte>)psiVal);
                            break;
                        case System.TypeCode.Boolean:
                            value = new PSIValueArray<Boolean>((PSIValueArray<Boolean>)psiVal);
                            break;
                        case System.TypeCode.Int16:
                            value = new PSIValueArray<Int16>((PSIValueArray<Int16>)psiVal);
                            break;
                        case System.TypeCode.Int32:
                            value = new PSIValueArray<Int32>((PSIValueArray<Int32>)psiVal);
                            break;
                        case System.TypeCode.Double:
                            value = new PSIValueArray<Double>((PSIValueArray<Double>)psiVal);
                            break;
                        case System.TypeCode.String:
                            value = new PSIValueArray<String>((PSIValueArray<String>)psiVal);
                            break;
                        case System.TypeCode.UInt16:
                            value = new PSIValueArray<UInt16>((PSIValueArray<UInt16>)psiVal);
                            break;
                        case System.TypeCode.UInt32:
                            value = new PSIValueArray<UInt32>((PSIValueArray<UInt32>)psiVal);
                            break;
                        case System.TypeCode.Single:
                            value = new PSIValueArray<Single>((PSIValueArray<Single>)psiVal);
                            break;
                        case System.TypeCode.Char:
                            value = new PSIValueArray<Char>((PSIValueArray<Char>)psiVal);
                            break;
                        case System.TypeCode.Int64:
                            value = new PSIValueArray<Int64>((PSIValueArray<Int64>)psiVal);
                            break;
                        case System.TypeCode.UInt64:
                            value = new PSIValueArray<UInt64>((PSIValueArray<UInt64>)psiVal);
                            break;
                        case System.TypeCode.Decimal:
                            value = new PSIValueArray<Decimal>((PSIValueArray<Decimal>)psiVal);
                            break;
                        case System.TypeCode.DateTime:
                            value = new PSIValueArray<System.DateTime>((PSIValueArray<System.DateTime>)psiVal);
                            break;
                        default:
                            throw new InvalidOperationException("Undefined Value Type");
                    }
                    return(value);
                }                    
            }
        }

        /// <summary>
        ///Creates a value Array based on another object that has already been created and an index that is to be updated
        /// </summary>
        /// <param name="DestPSIValue">Destination of the Value Array object.</param>
        /// <param name="index">One dimensional index of the value Array to updated</param>
        /// <param name="sourcePSIValue">Source PSIValue to provide data for the updated Value array.</param>
        /// <param name="cultureInfo">Provides the culture-specific conversions</param>
        /// <returns>Returns the value Array object created</returns>
        /// <exception cref="ArgumentException">Index array is more than 1 dimension.</exception>
        /// <exception cref="ArgumentException">Destination is not an array.</exception>
        /// <exception cref="ArgumentException">Cannot update more than one element in a Value Array</exception>
        public static IPSIValue CreateArray(IPSIValue DestPSIValue, Int32[] index, IPSIValue sourcePSIValue, CultureInfo cultureInfo)
        {
            if (!DestPSIValue.IsArray) { 
                throw new ArgumentException("Destination PSIValue is not an array"); 
            }

            if (index.Rank > 1) {                 
                throw new ArgumentException("More than 1 dimensions are not supported"); 
            }

            // Only one index is accepted. An empty index array passes this check but fails when
            // index[0] is read below.
            if (index.GetLength(0) > 1) { 
                throw new ArgumentException("More than 1 one element are not supported"); 
            }

            IConvertible data;
            if (sourcePSIValue.IsArray) {
                // A source array is accepted only if it has at most one element, and that element
                // supplies the new value.
                if (sourcePSIValue.ArraySize > 1) {
                    throw new ArgumentException("Updating more than one element of an array is not supported");
                } else {
                    data = sourcePSIValue.GetAsArray()[0];
                }
            } else {
                // Convert the source PSIValue to an IConvertible 
                data = PSIValue<Int32>.GetInnerValueAsIConvertible(sourcePSIValue);
            }

            // If the data we are given is a String, but the type we want to call is a numeric
            // then convert the string to a double first.
            // The reason for this is that the IConvertible interface does not support conversion
            // to numeric types from Strings (except ToURF16 et al - but that would be silly to use).
            // We could just cast the IConvertible object back to the type we want and assume it will work
            // however that would not be very pretty either
            if (data.GetTypeCode() == TypeCode.String && DestPSIValue.GetTypeCode() != TypeCode.String) {
                data = data.ToDouble(cultureInfo);
                // The culture is cleared once the string has been parsed, because data is now a
                // Double and the culture applies only to text.
                cultureInfo = null;
            }

            // Create the functional object for the relevant type
            IPSIValue value = null;
            // The element type of the destination decides the conversion, not the type of the
            // source.
            switch (DestPSIValue.TypeInformation)
            {
                case System.TypeCode.SByte:
                    // The destination is copied before the element is set, so DestPSIValue is left
                    // unchanged and a new value is returned.
                    value = new PSIValueArray<SByte>((PSIValueArray<SByte>)DestPSIValue, index[0], data.ToSByte(cultureInfo));
                    break;
                case System.TypeCode.Byte:
                    value = new PSIValueArray<Byte>((PSIValueArray<Byte>)DestPSIValue, index[0], data.ToByte(cultureInfo));
                    break;
                case System.TypeCode.Boolean:
                    value = new PSIValueArray<Boolean>((PSIValueArray<Boolean>)DestPSIValue, index[0], data.ToBoolean(cultureInfo));
                    break;
                case System.TypeCode.Int16:
                    value = new PSIValueArray<Int16>((PSIValueArray<Int16>)DestPSIValue, index[0], data.ToInt16(cultureInfo));
                    break;
                case System.TypeCode.Int32:
                    value = new PSIValueArray<Int32>((PSIValueArray<Int32>)DestPSIValue, index[0], data.ToInt32(cultureInfo));
                    break;
                case System.TypeCode.Double:
                    value = new PSIValueArray<Double>((PSIValueArray<Double>)DestPSIValue, index[0], data.ToDouble(cultureInfo));
                    break;
                case System.TypeCode.String:
                    value = new PSIValueArray<String>((PSIValueArray<String>)DestPSIValue, index[0], data.ToString(cultureInfo));
                    break;
                case System.TypeCode.UInt16:
                    value = new PSIValueArray<UInt16>((PSIValueArray<UInt16>)DestPSIValue, index[0], data.ToUInt16(cultureInfo));
                    break;
                case System.TypeCode.UInt32:
                    value = new PSIValueArray<UInt32>((PSIValueArray<UInt32>)DestPSIValue, index[0], data.ToUInt32(cultureInfo));
                    break;
                case System.TypeCode.Single:
                    value = new PSIValueArray<Single>((PSIValueArray<Single>)DestPSIValue, index[0], data.ToSingle(cultureInfo));
                    break;
                case System.TypeCode.Char:
                    value = new PSIValueArray<Char>((PSIValueArray<Char>)DestPSIValue, index[0], data.ToChar(cultureInfo));
                    break;
                case System.TypeCode.Int64:
                    value = new PSIValueArray<Int64>((PSIValueArray<Int64>)DestPSIValue, index[0], data.ToInt64(cultureInfo));
                    break;
                case System.TypeCode.UInt64:
                    value = new PSIValueArray<UInt64>((PSIValueArray<UInt64>)DestPSIValue, index[0], data.ToUInt64(cultureInfo));
                    break;
                case System.TypeCode.Decimal:
                    value = new PSIValueArray<Decimal>((PSIValueArray<Decimal>)DestPSIValue, index[0], data.ToDecimal(cultureInfo));
                    break;
                case System.TypeCode.DateTime:
                    value = new PSIValueArray<DateTime>((PSIValueArray<DateTime>)DestPSIValue, index[0], data.ToDateTime(cultureInfo));
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }
            return value;
        }

        ///<param name="valtype">The data type of the PSIValue array</param>
        /// <param name="data">BaseValue array of the data to use to populate the PSIValue array</param>
        public static IPSIValue CreateArray(System.TypeCode valtype, IConvertible[] data)
        {
            // This passes a null culture, so string parsing uses the current culture.
            return (CreateArray(valtype, data, null)); 
        }

        public static IPSIValue CreateArray(System.TypeCode valtype, IConvertible[] data, CultureInfo cultureInfo)
        {
            // A rank greater than 1 is rejected before any conversion is tried.
            if (data.Rank > 1) { 
                throw new ArgumentException("More than 1 dimensions are not supported"); 
            }

            // Check to see if we are converting from strings (if the base type we want is not a string)            
            if (data[0].GetTypeCode() == TypeCode.String && valtype != TypeCode.String) {
                // Need to convert the array to a numeric first
                IConvertible[] tempData = new IConvertible[data.Length];
                for (int i = 0; i < data.Length; i++) {
                    tempData[i] = data[i].ToDouble(cultureInfo);
                }
                data = tempData;
            }

            // Create the relevant functional object
            IPSIValue value = null;
            switch (valtype)
            {
                case System.TypeCode.SByte:
                    // Array.ConvertAll goes through the Convert overloads taking an object, which
                    // parse strings with the current culture and round numbers to even.
                    value = new PSIValueArray<SByte>(Array.ConvertAll(data, new Converter<IConvertible, SByte>(Convert.ToSByte)));
                    break;
                case System.TypeCode.Byte:
                    value = new PSIValueArray<Byte>(Array.ConvertAll(data, new Converter<IConvertible, Byte>(Convert.ToByte)));
                    break;
                case System.TypeCode.Boolean:
                    value = new PSIValueArray<Boolean>(Array.ConvertAll(data, new Converter<IConvertible, Boolean>(Convert.ToBoolean)));
                    break;
                case System.TypeCode.Int16:
                    value = new PSIValueArray<Int16>(Array.ConvertAll(data, new Converter<IConvertible, Int16>(Convert.ToInt16)));
                    break;
                case System.TypeCode.Int32:
                    value = new PSIValueArray<Int32>(Array.ConvertAll(data, new Converter<IConvertible, Int32>(Convert.ToInt32)));
                    break;
                case System.TypeCode.Double:
                    value = new PSIValueArray<Double>(Array.ConvertAll(data, new Converter<IConvertible, Double>(Convert.ToDouble)));
                    break;
                case System.TypeCode.String:
                    value = new PSIValueArray<String>(Array.ConvertAll(data, new Converter<IConvertible, String>(Convert.ToString)));
                    break;
                case System.TypeCode.UInt16:
                    value = new PSIValueArray<UInt16>(Array.ConvertAll(data, new Converter<IConvertible, UInt16>(Convert.ToUInt16)));
                    break;
                case System.TypeCode.UInt32:
                    value = new PSIValueArray<UInt32>(Array.ConvertAll(data, new Converter<IConvertible, UInt32>(Convert.ToUInt32)));
                    break;
                case System.TypeCode.Single:
                    value = new PSIValueArray<Single>(Array.ConvertAll(data, new Converter<IConvertible, Single>(Convert.ToSingle)));
                    break;
                case System.TypeCode.Char:
                    value = new PSIValueArray<Char>(Array.ConvertAll(data, new Converter<IConvertible, Char>(Convert.ToChar)));
                    break;
                case System.TypeCode.Int64:
                    value = new PSIValueArray<Int64>(Array.ConvertAll(data, new Converter<IConvertible, Int64>(Convert.ToInt64)));
                    break;
                case System.TypeCode.UInt64:
                    value = new PSIValueArray<UInt64>(Array.ConvertAll(data, new Converter<IConvertible, UInt64>(Convert.ToUInt64)));
                    break;
                case System.TypeCode.Decimal:
                    value = new PSIValueArray<Decimal>(Array.ConvertAll(data, new Converter<IConvertible, Decimal>(Convert.ToDecimal)));
                    break;
                case System.TypeCode.DateTime:
                    value = new PSIValueArray<DateTime>(Array.ConvertAll(data, new Converter<IConvertible, DateTime>(Convert.ToDateTime)));
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }
            return (value);
        }

        /// <summary>
        /// Creates a Value Array object by Deserializing data from a byte array
        /// </summary>
        /// <param name="valtype">TypeCode of Value Array to create</param>
        /// <param name="Data">Data to create the Value Array from</param>
        /// <returns>Value Array object created</returns>
        public static IPSIValue CreateArray(System.TypeCode valtype, byte[] Data)
        {
            IPSIValue value = null;
            switch (valtype)
            {
                case TypeCode.SByte:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(SByte); 
                        SByte[] newValue = new SByte[arraySize]; 
                        for (Int32 i = 0; i < arraySize; i++) {
                            // The cast reinterprets the byte in an unchecked context. Example: 200
                            // becomes -56.
                            newValue[i] = (SByte)Data[i];
                        } 
                        value = new PSIValueArray<SByte>(newValue); 
                    }
                    break;
                case TypeCode.Byte:
                    // The constructor copies Data, so later changes to the caller's buffer do not
                    // reach the value. An empty buffer gives a zero-length array, which the array
                    // constructor accepts.
                    value = new PSIValueArray<Byte>(Data);
                    break; 
                case TypeCode.Boolean:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(Boolean);
                        Boolean[] newValue = new Boolean[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            // Any nonzero byte reads as true, so a round trip normalises values
                            // such as 2 to 1.
                            newValue[i] = BitConverter.ToBoolean(Data, position);
                            position = position + 1;
                        }
                        value = new PSIValueArray<Boolean>(newValue); 
                    }
                    break;
                case TypeCode.Int16:
                    {
                        // Trailing bytes that do not fill a whole element are ignored. Example: 7
                        // bytes give 3 Int16 elements and the last byte is dropped.
                        Int32 arraySize = Data.GetLength(0) / sizeof(Int16);
                        Int16[] newValue = new Int16[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToInt16(Data, position);
                            position = position + sizeof(Int16);
                        }
                        value = new PSIValueArray<Int16>(newValue); 
                    }
                    break;
                case TypeCode.Int32:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(Int32);
                        Int32[] newValue = new Int32[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToInt32(Data, position);
                            position = position + sizeof(Int32);
                        }
                        value = new PSIValueArray<Int32>(newValue); 
                    }
                    break;
                case TypeCode.Double:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(Double);
                        Double[] newValue = new Double[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToDouble(Data, position);
                            position = position + sizeof(Double);
                        }
                        value = new PSIValueArray<Double>(newValue); 
                    }
                    break;
                case TypeCode.String:
                    {
                        // String requires special handling because the number of elements are in the string as characters
                        // which is a variable number of bytes so we need special handling for each element of the 
                        // array - so we do our own running byte count as we read each element out of the array
                        Int32 position = 0;
                        // The layout here is an Int32 element count, then for each element an
                        // Int32 byte length followed by that many encoded bytes. Unlike the other
                        // types, the count comes from the data and not from the buffer length.
                        Int32 arraySize = BitConverter.ToInt32(Data, position);
                        position = position + sizeof(Int32);
                        // Every element carries at least a 4-byte length prefix, so the count can
                        // be no more than the remaining bytes divided by 4. Example: a 24-byte
                        // buffer leaves 20 bytes after the count, so at most 5 elements are
                        // accepted.
                        if (arraySize < 0 || arraySize > (Data.Length - position) / sizeof(Int32)) {
                            throw new ArgumentException("Array length is invalid for the given data");
                        }
                        String[] newValue = new String[arraySize]; 
                        for (Int32 i = 0; i < arraySize; i++) 
                        { 
                            Int32 strsize = BitConverter.ToInt32(Data, position);
                            position = position + sizeof(Int32);
                            // strsize is a byte count, not a character count, so position moves by
                            // bytes and stays aligned with the next length prefix.
                            newValue[i] = IPSIValue.unicodeEncoder.GetString(Data, position, strsize);
                            position = position + strsize;
                        }
                        value = new PSIValueArray<String>(newValue); 
                    }
                    break;
                case TypeCode.UInt16:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(UInt16);
                        UInt16[] newValue = new UInt16[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToUInt16(Data, position);
                            position = position + sizeof(UInt16);
                        }
                        value = new PSIValueArray<UInt16>(newValue); 
                    }
                    break;
                case TypeCode.UInt32:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(UInt32);
                        UInt32[] newValue = new UInt32[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToUInt32(Data, position);
                            position = position + sizeof(UInt32);
                        }
                        value = new PSIValueArray<UInt32>(newValue); 
                    }
                    break;
                case TypeCode.Single:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(Single);
                        Single[] newValue = new Single[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToSingle(Data, position);
                            position = position + sizeof(Single);
                        }
                        value = new PSIValueArray<Single>(newValue); 
                    }
                    break;
                case TypeCode.Char:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(Char);
                        Char[] newValue = new Char[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToChar(Data, position);
                            position = position + sizeof(Char);
                        }
                        value = new PSIValueArray<Char>(newValue); 
                    }
                    break;
                case TypeCode.Int64:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(Int64);
                        Int64[] newValue = new Int64[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToInt64(Data, position);
                            position = position + sizeof(Int64);
                        }
                        value = new PSIValueArray<Int64>(newValue); 
                    }
                    break;
                case TypeCode.UInt64:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(UInt64);
                        UInt64[] newValue = new UInt64[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            newValue[i] = BitConverter.ToUInt64(Data, position);
                            position = position + sizeof(UInt64);
                        }
                        value = new PSIValueArray<UInt64>(newValue); 
                    }
                    break;
                case TypeCode.Decimal:
                    {
                        // Each Decimal takes four Int32 words, 16 bytes in all, in the order the
                        // Decimal(int[]) constructor expects. That constructor throws
                        // ArgumentException if the last word is not a valid flags value.
                        Int32 arraySize = Data.GetLength(0) / 16; // 128-bit / 8
                        Decimal[] newValue = new Decimal[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            Int32[] bits = new Int32[4];
                            // position advances inside the inner loop, so each outer pass consumes
                            // exactly 16 bytes.
                            for (Int32 j = 0; j < 4; ++j, position += 4)
                            {
                                bits[j] = BitConverter.ToInt32(Data, position);
                            }

                            newValue[i] = new Decimal(bits);
                        }
                        value = new PSIValueArray<Decimal>(newValue); 
                    }
                    break;
                case TypeCode.DateTime:
                    {
                        Int32 arraySize = Data.GetLength(0) / sizeof(Int64);
                        System.DateTime[] newValue = new System.DateTime[arraySize]; 
                        Int32 position = 0;
                        for (Int32 i = 0; i < arraySize; i++)
                        {
                            // FromBinary restores the Kind stored by ToBinary, so local, UTC and
                            // unspecified times survive a round trip.
                            Int64 dtval = BitConverter.ToInt64(Data, position);
                            newValue[i] = System.DateTime.FromBinary(dtval);
                            position = position + sizeof(Int64);
                        }
                        value = new PSIValueArray<System.DateTime>(newValue); 
                    }
                    break;
                default:
                    throw new InvalidOperationException("Undefined Value Type");
            }
            return (value);
        }
    } // End of Class
} // End of Namespace
