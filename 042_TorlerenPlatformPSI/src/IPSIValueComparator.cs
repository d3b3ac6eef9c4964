using System;
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Custom comparator created to explicitly deal with IPSIValue objects of different type
    /// that may be being compared as part of a set operation
    /// </summary>
    public class IPSIValueComparator : IComparer<IPSIValue>
    {
        /// <summary>
        /// New comparator used for IPSIValue objects in the Compare method.
        /// This comparator attempts to deal with dodgy comparisons when they are
        /// made between different types such as string and byte
        /// </summary>
        /// <param name="v1">IPSIValue one to compare</param>
        /// <param name="v2">IPSIValue two to compare</param>
        /// <returns>1 = greater than, 0 = equal, -1 = less than</returns>
        public int Compare(IPSIValue v1, IPSIValue v2)
        {
            // if both null they are considered equal
            if (v1 == null && v2 == null)
            {
                // Two missing values are treated as equal, so a null never sorts away from another
                // null.
                return 0;
            }

            // else if v1 is null then v1 has no value, return -1
            if(v1 == null)
            {
                // A null value always sorts before any non-null value, so nulls come first in an
                // ascending sort.
                return -1;
            }

            // else if v2 is null then v2 has no value so return 1
            if(v2 == null)
            {
                return 1;
            }

            // if the what we're comparing is an array then simply return comparison for both
            // being an array as there'll never be a need to compare byte info unless the set
            // is simply being sorted
            if (v1.IsArray)
            {
                if (v1.GetAsBytes() != v2.GetAsBytes())
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }

            // do a check on the type that we have
            switch (v1.TypeInformation)
            {
                // Only v1's type chooses the accessor, and v2 is read as that same type. Only
                // element 0 of each value is compared.
                case TypeCode.Boolean:

                    // Boolean ordering puts false before true.
                    return v1.GetAsBoolean(0).CompareTo(v2.GetAsBoolean(0));

                case TypeCode.Byte:

                    return v1.GetAsByte(0).CompareTo(v2.GetAsByte(0));

                case TypeCode.Char:

                    return v1.GetAsChar(0).CompareTo(v2.GetAsChar(0));

                case TypeCode.Decimal:

                    return v1.GetAsDecimal(0).CompareTo(v2.GetAsDecimal(0));

                case TypeCode.Double:

                    // With Double.CompareTo, NaN sorts before every other number and compares
                    // equal to another NaN.
                    return v1.GetAsDouble(0).CompareTo(v2.GetAsDouble(0));

                case TypeCode.Int16:

                    return v1.GetAsInt16(0).CompareTo(v2.GetAsInt16(0));

                case TypeCode.Int32:

                    return v1.GetAsInt32(0).CompareTo(v2.GetAsInt32(0));

                case TypeCode.Int64:

                    return v1.GetAsInt64(0).CompareTo(v2.GetAsInt64(0));

                case TypeCode.Single:

                    // Single follows the same NaN rule as Double.
                    return v1.GetAsSingle(0).CompareTo(v2.GetAsSingle(0));

                case TypeCode.String:

                    // String.CompareTo uses the current culture, so the order can change with the
                    // thread's culture settings.
                    return v1.GetAsString(0).CompareTo(v2.GetAsString(0));

                case TypeCode.UInt16:

                    return v1.GetAsUInt16(0).CompareTo(v2.GetAsUInt16(0));

                case TypeCode.UInt32:

                    return v1.GetAsUInt32(0).CompareTo(v2.GetAsUInt32(0));

                case TypeCode.UInt64:

                    return v1.GetAsUInt64(0).CompareTo(v2.GetAsUInt64(0));

                // Types not listed above fall back to a difference test with a zero tolerance, so
                // any difference at all counts as unequal; unequal values are then ordered by
                // their double values, the ones the difference test compared.
                default:

                    // if its none of the above then see if its different or not
                    if (!v1.DifferenceCompare(v2, 0d))
                    {
                        // its the same - return equal result
                        return 0;
                    }

                    // everything else is different so order it by its double value
                    return v1.GetAsDouble(0).CompareTo(v2.GetAsDouble(0));
            }
        }
    }
}
