using System;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Defines the UTC Time of some PSI event, can be converted back and forth from DateTime
    /// </summary>
    [Serializable]
    public struct Timestamp : IComparable<Timestamp>
    {
        /// <summary>
        /// File time in 100 ns ticks since 1601 UTC. 0 is used elsewhere to mean unset.
        /// </summary>
        private long value;

        /// <summary>
        /// Initializes a new instance of the Instance class using the specified file
        /// time as the time.
        /// </summary>
        /// <param name="i">Time stamp in 100-nanosecond intervals that have elapsed since 12:00:00 midnight, January 1, 1601 A.D. (C.E.) Coordinated Universal Time.</param>
        public Timestamp(long i)
        {
            this.value = i;
        }

        /// <summary>
        /// Determines whether the specified object instance is equal to another object
        /// instance.
        /// </summary>
        /// <param name="obj">An object instance to compare with this instance.</param>
        /// <returns>True, if this instance is equal to obj; otherwise, false. Returns false if obj is null.</returns>
        public override bool Equals(object obj)
        {
            if (! (obj is Timestamp))
            {
                return false;
            }

            // Only a boxed Timestamp can be equal. A boxed long with the same value is not.
            return ((Timestamp)obj).value == value;
        }

        /// <summary>
        /// The unique hash value for all Timestamp types
        /// </summary>
        /// <returns>Hash value of the time stamp.</returns>
        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        /// <summary>
        /// The numeric value of the time stamp, as a 100 nanosecond interval that have elapsed since 12:00:00 midnight, January 1, 1601 A.D. (C.E.) Coordinated Universal Time.
        /// </summary>
        /// <returns>The value of this instance.</returns>
        public override string ToString()
        {
            return value.ToString();
        }       

        /// <summary>
        /// Implicitly converts from a Timestamp to a file time.
        /// </summary>
        /// <param name="V">The Timestamp</param>
        /// <returns>The raw time stamp in 100-nanosecond intervals that have elapsed since 12:00:00 midnight, January 1, 1601 A.D. (C.E.) Coordinated Universal Time.</returns>
        public static implicit operator long(Timestamp V)
        {
            return V.value;
        }

        /// <summary>
        /// Implicitly converts from a file time to a Timestamp.
        /// </summary>
        /// <param name="n">A time stamp in 100-nanosecond intervals that have elapsed since 12:00:00 midnight, January 1, 1601 A.D. (C.E.) Coordinated Universal Time.</param>
        /// <returns>Timestamp instance corresponding to given file time.</returns>
        public static implicit operator Timestamp(long n)
        {
            return new Timestamp(n);
        }

        /// <summary>
        /// Returns a boolean indication of whether the numeric value of this timestamp equals that of another.
        /// </summary>
        /// <param name="V">Time stamp.</param>
        /// <param name="n">The raw time stamp in 100-nanosecond intervals that have elapsed since 12:00:00 midnight, January 1, 1601 A.D. (C.E.) Coordinated Universal Time.</param>
        /// <returns>True if both 64-bit numbers are equal.</returns>
        public static bool operator ==(Timestamp V, long n)
        {
            return V.value == n;
        }

        /// <summary>
        /// Returns a boolean indication of whether the numeric value of this timestamp doesn't equal that of another.
        /// </summary>
        /// <param name="V">Time stamp</param>
        /// <param name="n">The raw time stamp in 100-nanosecond intervals that have elapsed since 12:00:00 midnight, January 1, 1601 A.D. (C.E.) Coordinated Universal Time.</param>
        /// <returns>True if both 64-bit numbers are different.</returns>
        public static bool operator !=(Timestamp V, long n)
        {
            return V.value != n;
        }

        /// <summary>
        /// Implicitly converts from a Timestamp to a DateTime
        /// </summary>
        /// <param name="V">The Timestamp</param>
        /// <returns>DateTime representation of timestamp instance.</returns>
        public static implicit operator DateTime(Timestamp V)
        {
            // FromFileTime returns local time and throws for negative values or values beyond the
            // DateTime range. Callers that may hold 0 or out-of-range values check first.
            return DateTime.FromFileTime(V.value);
        }

        /// <summary>
        /// Implicitly converts from a DateTime to a Timestamp
        /// </summary>
        /// <param name="d">The DateTime</param>
        /// <returns>Timestamp representation of DateTime.</returns>
        public static implicit operator Timestamp(DateTime d)
        {
            // ToFileTime treats an Unspecified kind as local, and throws for dates before 1601
            // UTC.
            return new Timestamp(d.ToFileTime());
        }

        # region IComparable<Timestamp> Members

        /// <summary>
        /// This is an explicit comparison, not value - that.value, so it cannot overflow at the
        /// extremes of long.
        /// </summary>
        public int CompareTo(Timestamp that)
        {
            if(this.value < that.value)
            {
                return -1;
            }
            else if(this.value == that.value)
            {
                return 0;
            }

            return 1;
        }

        #endregion
    }
}
