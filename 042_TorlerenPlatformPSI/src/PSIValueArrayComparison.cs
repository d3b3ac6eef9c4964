using System;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Equality and ordering of value arrays: equal when they have the same length and every
    /// element compares equal; otherwise ordered by the first differing element, then by length.
    /// </summary>
    public sealed partial class PSIValueArray<T>
    {
        public bool Equals(PSIValueArray<T> other)
        {
            return !ReferenceEquals(other, null) && CompareTo(other) == 0;
        }

        public int CompareTo(PSIValueArray<T> other)
        {
            if (ReferenceEquals(other, null))
            {
                return 1;
            }
            int common = Math.Min(valueData.Length, other.valueData.Length);
            for (int i = 0; i < common; i++)
            {
                int result = valueData[i].CompareTo(other.valueData[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return valueData.Length.CompareTo(other.valueData.Length);
        }
    }
}
