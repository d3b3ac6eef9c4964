/*
 * Value type for a span from a start time to an end time, with a defined flag so that the default
 * value acts as Undefined. Construction rejects a start after the end and a mix of Local and Utc
 * kinds, while Unspecified may pair with either. Union, Intersection, TrimStart, PeriodAfter and
 * PeriodBefore return new periods and give Undefined inputs special handling. The Start, End,
 * Duration and Kind accessors throw on an undefined period, and Includes(DateTime) treats the end
 * as exclusive.
 */
using System;
using System.ComponentModel;

#pragma warning disable 1591

namespace Torleren.Common
{
    [Serializable]
    [TypeConverter(typeof(TimePeriodConverter))]
    public struct TimePeriod
    {
        private readonly DateTime start;
        private readonly DateTime end;
        /// <summary>
        /// False only for default-constructed values, because the public constructor always sets
        /// it; this tells Undefined apart from a zero-length period at DateTime.MinValue.
        /// </summary>
        private readonly bool defined;

        public static readonly TimePeriod Undefined = new TimePeriod();
        /// <summary>
        /// Covers the whole DateTime range; both bounds have Unspecified kind.
        /// </summary>
        public static readonly TimePeriod MaxValue = new TimePeriod(DateTime.MinValue, DateTime.MaxValue);

        public TimePeriod(DateTime start, DateTime end)
        {
            // An equal start and end is allowed and gives a zero-length period.
            if (start > end)
            {
                throw new ArgumentException(string.Format(
                    "The start time must be less than or equal to the end time. " +
                    "Start: {0}, End: {1}",
                    DateTimeHelper.ToHighResString(start),
                    DateTimeHelper.ToHighResString(end)),
                    "start");
            }
            
            // Kinds only have to match when both are specified: Utc with Local fails this check,
            // while Utc with Unspecified passes.
            ArgumentCheck.IsTrue(checkKindsCompatible(start.Kind, end.Kind), "start",
                "The start and end date time parameters are different of a different date time 'kind'. Start: {0}, End: {1}", start.Kind, end.Kind);
            this.start = start;
            this.end = end;
            this.defined = true;
        }

        public DateTime Start
        {
            get
            {
                if (!defined) {
                    throw new InvalidOperationException("The time period is undefined.");
                }
                return start;
            }
        }

        public DateTime End
        {
            get
            {
                if (!defined) {
                    throw new InvalidOperationException("The time period is undefined.");
                }
                return end;
            }
        }

        public TimeSpan Duration 
        {
            get 
            {
                if (!defined) {
                    throw new InvalidOperationException("The time period is undefined.");
                }
                return end - start;
            }
        }

        public bool IsDefined
        {
            get { return defined; }
        }

        public DateTimeKind Kind
        {
            get 
            {
                if (!defined) {
                    throw new InvalidOperationException("The time period is undefined.");
                }

                // A mix of Unspecified with a specified kind reports Unspecified; otherwise the
                // constructor has ensured both kinds match, so start's kind is returned.
                if (start.Kind == DateTimeKind.Unspecified || end.Kind == DateTimeKind.Unspecified)
                {
                    return DateTimeKind.Unspecified;
                }

                return start.Kind;
            }
        }

        public static bool operator ==(TimePeriod period1, TimePeriod period2)
        {
            return period1.equals(period2);
        }

        public static bool operator !=(TimePeriod period1, TimePeriod period2)
        {
            return !period1.equals(period2);
        }
        
        public TimePeriod ToLocalTime()
        {
            // Goes through Start and End, so an undefined period throws here; ToLocalTime treats
            // Unspecified values as UTC.
            return new TimePeriod(Start.ToLocalTime(), End.ToLocalTime());
        }

        public static TimePeriod Union(TimePeriod period1, TimePeriod period2)
        {
            if (!period1.defined)
            {
                // Undefined acts as the identity: the union with it is the other period unchanged.
                return period2;
            }

            if (!period2.defined)
            {
                return period1;
            }

            // The result also spans any gap between disjoint periods, so 1:00–2:00 and 3:00–4:00
            // give 1:00–4:00.
            DateTime start = DateTimeHelper.Min(period1.Start, period2.Start);
            DateTime end = DateTimeHelper.Max(period1.End, period2.End);

            return new TimePeriod(start, end);
        }

        public static TimePeriod Intersection(TimePeriod period1, TimePeriod period2)
        {
            if (!period1.defined) {
                // Undefined on either side makes the intersection Undefined, unlike Union.
                return Undefined;
            }

            if (!period2.defined) {
                return Undefined;
            }

            DateTime start = DateTimeHelper.Max(period1.Start, period2.Start);
            DateTime end = DateTimeHelper.Min(period1.End, period2.End);

            // Periods that only touch, such as 1:00–2:00 and 2:00–3:00, give the zero-length
            // period 2:00–2:00; only a real gap gives Undefined.
            if (start <= end)
            {
                return new TimePeriod(start, end);
            }

            return Undefined;
        }

        /// <summary>
        /// Trims the start of the time period.
        /// </summary>
        /// <param name="timePeriod">The time period.</param>
        /// <param name="time">The time.</param>
        /// <returns>A new time period.</returns>
        public static TimePeriod TrimStart(TimePeriod timePeriod, DateTime time)
        {
            if (!timePeriod.defined) {
                return Undefined;
            }

            if (time < timePeriod.Start)
            {
                // A trim time before the start leaves the period unchanged.
                return timePeriod;
            }

            // Includes excludes the end, so trimming 1:00–3:00 at 2:00 gives 2:00–3:00, while
            // trimming at 3:00 or later gives Undefined.
            if (timePeriod.Includes(time))
            {
                return new TimePeriod(time, timePeriod.End);
            }

            return Undefined;
        }

        public static TimePeriod PeriodAfter(TimePeriod period)
        {
            if (!period.defined)
            {
                // For an Undefined input, both PeriodAfter and PeriodBefore return the full range.
                return MaxValue;
            }

            // The new period starts exactly at the old end, so the two share that instant.
            return new TimePeriod(period.end, DateTime.MaxValue);
        }

        public static TimePeriod PeriodBefore(TimePeriod period)
        {
            if (!period.defined) {
                return MaxValue;
            }

            return new TimePeriod(DateTime.MinValue, period.start);
        }

        public bool Includes(DateTime time)
        {
            // Half-open test: the start is included and the end excluded, so a zero-length period
            // includes no time; an undefined period, with both fields at DateTime.MinValue,
            // includes nothing.
            return time >= start && time < end;
        }

        public bool Includes(TimePeriod period)
        {
            // Both ends are inclusive, so a period includes itself and a zero-length period at its
            // own end; the defined flag is not consulted on either side.
            return period.start >= start && period.end <= end;
        }
        
        public override bool Equals(object obj)
        {
            if (obj is TimePeriod)
            {
                TimePeriod period = (TimePeriod) obj;
                return equals(period);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the same three fields that equals compares, so equal periods hash
            // alike.
            return start.GetHashCode() ^ end.GetHashCode() ^ defined.GetHashCode();
        }

        public override string ToString()
        {
            if (!defined) {
                return "TimePeriod (Undefined)";
            }

            // Compares through equals, so only a defined period from DateTime.MinValue to
            // DateTime.MaxValue gets this label.
            if (this == MaxValue)
            {
                return "TimePeriod (MaxValue)";
            }

            return string.Format("TimePeriod ({0:yyyy-MM-dd HH:mm:ss.fffffff} to {1:yyyy-MM-dd HH:mm:ss.fffffff})", start, end);
        }

        /// <summary>
        /// Returns a <see cref="TimePeriod"/> instance that represents
        /// a period that lasts for a duration of a single Tick, i.e. the smallest period of time
        /// that can be represented.
        /// </summary>
        /// <param name="start">The DateTime in which the period starts.</param>
        /// <returns>The new TimePeriod instance.</returns>
        public static TimePeriod Instant(DateTime start)
        {
            // Adding one tick to DateTime.MaxValue would go past the DateTime range, so that start
            // is refused.
            if (start == DateTime.MaxValue) {
                throw new ArgumentOutOfRangeException("start");
            }
            // The end is built from ticks alone and so has Unspecified kind, which
            // checkKindsCompatible accepts with any start kind.
            DateTime end = new DateTime(start.Ticks + 1);
            return new TimePeriod(start, end);
        }

        private static bool checkKindsCompatible(DateTimeKind startKind, DateTimeKind endKind)
        {
            if (startKind == DateTimeKind.Unspecified)
            {
                return true;
            }

            if (endKind == DateTimeKind.Unspecified)
            {
                return true;
            }

            return startKind == endKind;
        }

        private bool equals(TimePeriod period)
        {
            // DateTime equality compares ticks only, so a Utc period and a Local period with the
            // same ticks are equal.
            return period.start == this.start && period.end == this.end && period.defined == defined;
        }
    }
}
