/**
 *  Implements a means of checking the type of datasource item values.
 */

using System;
using System.Text;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Describes one supported value type: its TypeCode, its CLR type, its width in bytes, whether
    /// it is scalable, and its value range held as doubles.
    /// </summary>
    public class TypeInformation
    {
        public TypeCode Code;
        public Type Type;
        /// <summary>
        /// The table built below registers String and DateTime with a width of 0.
        /// </summary>
        public int Width;
        public bool Scalable;
        /// <summary>
        /// Char, String, Decimal and DateTime are registered with 0 for both bounds, so these two
        /// fields give no usable range for them.
        /// </summary>
        public double MinValueDouble;
        public double MaxValueDouble;

        public TypeInformation(TypeCode code, Type type, int width, double minValue, double maxValue, bool scalable)
        {
            Code = code;
            Type = type;
            Width = width;
            MinValueDouble = minValue;
            MaxValueDouble = maxValue;
            Scalable = scalable;
        }
    }

    public static class TypeManager
    {
        /// <summary>
        /// Indexed by the int value of a TypeCode; any slot whose code is not registered in the
        /// static constructor stays null.
        /// </summary>
        public static TypeInformation[] SupportedTypeInformation;

        public static TypeInformation BooleanInfo;
        public static TypeInformation SByteInfo;
        public static TypeInformation ByteInfo;
        public static TypeInformation CharInfo;
        public static TypeInformation SingleInfo;
        public static TypeInformation DoubleInfo;
        public static TypeInformation Int16Info;
        public static TypeInformation UInt16Info;
        public static TypeInformation Int32Info;
        public static TypeInformation UInt32Info;
        public static TypeInformation Int64Info;
        public static TypeInformation UInt64Info;
        public static TypeInformation StringInfo;
        public static TypeInformation DecimalInfo;
        public static TypeInformation DateTimeInfo;

        private static UnicodeEncoding unicodeEncoder;


        /// <summary>
        /// Sizes the table to the largest TypeCode value plus one, so every TypeCode cast to int is
        /// a valid index. It then registers fifteen types, putting each both in its named field and
        /// in its table slot.
        /// </summary>
        static TypeManager()
        {
            Int32 largest = 0;
            // The declared TypeCode values skip a number, so the loop looks for the largest value
            // rather than counting members; String is 18, which gives the table 19 slots.
            foreach (Int32 code in Enum.GetValues(typeof(TypeCode)))
                if (code > largest) largest = code;
            SupportedTypeInformation = new TypeInformation[largest+1];
            SupportedTypeInformation.Initialize();


            // Boolean is stored as one byte and takes the range 0 to 1.
            BooleanInfo = new TypeInformation(TypeCode.Boolean, typeof(bool), 1, 0, 1, false);
            SupportedTypeInformation[(Int32)TypeCode.Boolean] = BooleanInfo;
            // Scalable is true only for SByte, Byte, Single, Double, Int16, UInt16, Int32 and
            // UInt32. Boolean, Char, the 64-bit integers, String, Decimal and DateTime are
            // registered as not scalable.
            SByteInfo = new TypeInformation(TypeCode.SByte, typeof(sbyte), 1, sbyte.MinValue, sbyte.MaxValue, true);
            SupportedTypeInformation[(Int32)TypeCode.SByte] = SByteInfo;
            ByteInfo = new TypeInformation(TypeCode.Byte, typeof(byte), 1, 0, byte.MaxValue, true);
            SupportedTypeInformation[(Int32)TypeCode.Byte] = ByteInfo;
            CharInfo = new TypeInformation(TypeCode.Char, typeof(char), 2, 0, 0, false);
            SupportedTypeInformation[(Int32)TypeCode.Char] = CharInfo;
            // For Single and Double the bounds are the type's own MinValue and MaxValue, spanning
            // the full negative-to-positive range.
            SingleInfo = new TypeInformation(TypeCode.Single, typeof(Single), 4, Single.MinValue, Single.MaxValue, true);
            SupportedTypeInformation[(Int32)TypeCode.Single] = SingleInfo;
            DoubleInfo = new TypeInformation(TypeCode.Double, typeof(double), 8, double.MinValue, double.MaxValue, true);
            SupportedTypeInformation[(Int32)TypeCode.Double] = DoubleInfo;
            Int16Info = new TypeInformation(TypeCode.Int16, typeof(Int16), 2, Int16.MinValue, Int16.MaxValue, true);
            SupportedTypeInformation[(Int32)TypeCode.Int16] = Int16Info;
            UInt16Info = new TypeInformation(TypeCode.UInt16, typeof(UInt16), 2, UInt16.MinValue, UInt16.MaxValue, true);
            SupportedTypeInformation[(Int32)TypeCode.UInt16] = UInt16Info;
            Int32Info = new TypeInformation(TypeCode.Int32, typeof(Int32), 4, Int32.MinValue, Int32.MaxValue, true);
            SupportedTypeInformation[(Int32)TypeCode.Int32] = Int32Info;
            UInt32Info = new TypeInformation(TypeCode.UInt32, typeof(UInt32), 4, UInt32.MinValue, UInt32.MaxValue, true);
            SupportedTypeInformation[(Int32)TypeCode.UInt32] = UInt32Info;
            Int64Info = new TypeInformation(TypeCode.Int64, typeof(Int64), 8, Int64.MinValue, Int64.MaxValue, false);
            SupportedTypeInformation[(Int32)TypeCode.Int64] = Int64Info;
            UInt64Info = new TypeInformation(TypeCode.UInt64, typeof(UInt64), 8, UInt64.MinValue, UInt64.MaxValue, false);
            SupportedTypeInformation[(Int32)TypeCode.UInt64] = UInt64Info;
            StringInfo = new TypeInformation(TypeCode.String, typeof(string), 0, 0, 0, false);
            SupportedTypeInformation[(Int32)TypeCode.String] = StringInfo;
            // Decimal is given a 16-byte width but no range.
            DecimalInfo = new TypeInformation(TypeCode.Decimal, typeof(decimal), 16, 0, 0, false);
            SupportedTypeInformation[(Int32)TypeCode.Decimal] = DecimalInfo;
            DateTimeInfo = new TypeInformation(TypeCode.DateTime, typeof(DateTime), 0, 0, 0, false);
            SupportedTypeInformation[(Int32)TypeCode.DateTime] = DateTimeInfo;
            // The arguments select little-endian UTF-16 with a byte order mark.
            unicodeEncoder = new UnicodeEncoding(false, true);
        }

        /// <summary>
        /// Returns true for exactly the fifteen codes that have a slot filled in
        /// SupportedTypeInformation. Empty, Object and DBNull return false, and their table slots
        /// stay null.
        /// </summary>
        public static bool IsSupportedType(TypeCode type)
        {
            switch (type)
            {
                case TypeCode.Boolean:
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                case TypeCode.DateTime:
                case TypeCode.String:
                    return true;
                default:
                    return false;
            }
        }
    }
}
