using System;

namespace Torleren.Common
{
    /// <summary>
    /// Provides extra functionality for the <see cref="TimeSpan"/> class.
    /// </summary>
    public class TimeSpanHelper
    {
        /// <summary>
        /// Returns the longest <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="timeSpan1">The first <see cref="TimeSpan"/> to compare.</param>
        /// <param name="timeSpan2">The second <see cref="TimeSpan"/> to compare.</param>
        /// <returns>The longest <see cref="TimeSpan"/>.</returns>
        public static TimeSpan Max(TimeSpan timeSpan1, TimeSpan timeSpan2)
        {
            // On a tie timeSpan2 is returned. Equal TimeSpan values are indistinguishable, so the
            // result is the same either way.
            return (timeSpan1 > timeSpan2) ? timeSpan1 : timeSpan2;
        }

        /// <summary>
        /// Returns the shortest <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="timeSpan1">The first <see cref="TimeSpan"/> to compare.</param>
        /// <param name="timeSpan2">The second <see cref="TimeSpan"/> to compare.</param>
        /// <returns>The shortest <see cref="TimeSpan"/>.</returns>
        public static TimeSpan Min(TimeSpan timeSpan1, TimeSpan timeSpan2)
        {
            // On a tie timeSpan2 is returned, with the same effect as in Max.
            return (timeSpan1 < timeSpan2) ? timeSpan1 : timeSpan2;
        }

        /// <summary>
        /// Retrieves the total value of the time span in the specified <see cref="DateTimeResolution"/>.
        /// </summary>
        /// <param name="timeSpan">The <see cref="TimeSpan"/>.</param>
        /// <param name="resolution">The <see cref="DateTimeResolution"/> units.</param>
        /// <returns>The total value of the time span in the specified resolution.</returns>
        public static double Total(TimeSpan timeSpan, DateTimeResolution resolution)
        {
            // For example, 90 minutes gives 1.5 for Hour, 0.0625 for Day and 5400 for Second.
            switch (resolution)
            {
                case DateTimeResolution.Day:
                    return timeSpan.TotalDays;

                case DateTimeResolution.Hour:
                    return timeSpan.TotalHours;

                case DateTimeResolution.Minute:
                    return timeSpan.TotalMinutes;

                case DateTimeResolution.Second:
                    return timeSpan.TotalSeconds;

                case DateTimeResolution.Millisecond:
                    return timeSpan.TotalMilliseconds;

                case DateTimeResolution.Tick:
                    // The tick count is a long converted to double. Past 2^53 ticks (about 28.5
                    // years) the result is no longer exact.
                    return timeSpan.Ticks;

                default:
                    // Any other value, including an integer cast to DateTimeResolution, throws
                    // InvalidOperationException rather than ArgumentException.
                    throw new InvalidOperationException(
                        string.Format("The DateTimeResolution of '{0}' is not supported.", resolution));
            }
        }
    }
}
