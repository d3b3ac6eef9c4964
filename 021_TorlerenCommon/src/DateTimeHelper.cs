using System;
using System.Globalization;
using Torleren.Common.Globalization;

namespace Torleren.Common
{
    /// <summary>
    /// Contains helper methods for formatting <see cref="System.DateTime"/> class.
    /// </summary>
    public static class DateTimeHelper
    {
        #region Private Constants
        /// <summary>
        /// Seven fraction digits keep the full tick precision, so formatting and parsing back gives
        /// the same value.
        /// </summary>
        private const string highResFormat = "yyyy-MM-dd HH:mm:ss.fffffff";
        /// <summary>
        /// The trailing Z is a literal; callers must pass UTC or Unspecified times for it to be
        /// true, and Local times are converted first.
        /// </summary>
        private const string iso8601Format = "yyyy-MM-ddTHH:mm:ssZ";
        #endregion //Private Constants

        #region Private Static Fields
        private static readonly DateTime maxValueUtc;
        private static readonly DateTime minValueUtc;
        #endregion //Privates

        #region Public Static Properties
        /// <summary>
        /// Gets the minimum DateTime value that is expressed in UTC.
        /// </summary>
        public static DateTime MinValueUtc
        {
            get
            {
                return minValueUtc;
            }
        }

        /// <summary>
        /// Gets the maximum DateTime value that is expressed in UTC.
        /// </summary>
        public static DateTime MaxValueUtc
        {
            get
            {
                return maxValueUtc;
            }
        }

        #endregion // Public Static Properties

        #region Public Static Methods

        /// <summary>
        /// Returns the maximum DateTime.
        /// </summary>
        /// <param name="dateTime1">
        /// The first DateTime.
        /// </param>
        /// <param name="dateTime2">
        /// The second DateTime.
        /// </param>
        /// <returns>
        /// The maximum DateTime.
        /// </returns>
        public static DateTime Max(DateTime dateTime1, DateTime dateTime2)
        {
            if (dateTime1 > dateTime2)
            {
                return dateTime1;
            }

            return dateTime2;
        }

        /// <summary>
        /// Returns the minimum DateTime.
        /// </summary>
        /// <param name="dateTime1">
        /// The first DateTime.
        /// </param>
        /// <param name="dateTime2">
        /// The second DateTime.
        /// </param>
        /// <returns>
        /// The minimum DateTime.
        /// </returns>
        public static DateTime Min(DateTime dateTime1, DateTime dateTime2)
        {
            if (dateTime1 < dateTime2)
            {
                return dateTime1;
            }

            return dateTime2;
        }

        /// <summary>
        /// Format the datetime using the format yyyy-MM-dd HH:mm:ss.fffffff
        /// </summary>
        /// <param name="dateTime">DateTime</param>
        /// <returns>DateTime as a string</returns>
        public static string ToHighResString(DateTime dateTime)
        {
            return dateTime.ToString(highResFormat);
        }

        /// <summary>
        /// Format the datetime using the format yyyy-MM-dd HH:mm:ss.fffffff
        /// </summary>
        /// <param name="dateTime">dateTime</param>
        /// <returns>DateTime from the string</returns>
        public static DateTime FromHighResString(string dateTime)
        {
            // Passing a null provider means the current culture is used for parsing.
            return DateTime.ParseExact(dateTime, highResFormat, null);
        }

        /// <summary>
        /// Format the DateTime using the format yyyy-MM-ddTHH:mm:ssZ
        /// </summary>
        /// <param name="dateTime">DateTime</param>
        /// <returns>DateTime as a string</returns>
        /// <remarks>If the DateTime is local, it is first converted to UTC.</remarks>
        public static string ToIso8601String(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Local)
            {
                DateTime utcDateTime = dateTime.ToUniversalTime();
                return utcDateTime.ToString(iso8601Format, DisplayFormatInfo.InvariantDisplayFormat);
            }
            else
            {
                return dateTime.ToString(iso8601Format, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Format the datetime using the format yyyy-MM-ddTHH:mm:ssZ
        /// </summary>
        /// <param name="dateTimeString">DateTime</param>
        /// <returns>DateTime from the string</returns>
        public static DateTime FromIso8601String(string dateTimeString)
        {
            // AdjustToUniversal yields a UTC-kind value; input must match the format exactly or a
            // FormatException is thrown.
            return DateTime.ParseExact(dateTimeString, iso8601Format, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Changes the specified date time to be a time period that starts at the specified resolution.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="resolution">The resolution.</param>
        /// <returns>A new date time instance at the start of the specified resolution.</returns>
        public static DateTime RoundDown(DateTime dateTime, DateTimeResolution resolution)
        {
            // MaxValue is returned unchanged so the end-of-time sentinel survives rounding.
            if (dateTime == DateTime.MaxValue || resolution == DateTimeResolution.Tick)
            {
                return dateTime;
            }
            
            long ticksToTrim = getTicksPerResolution(resolution);
            // Removes the remainder within the period; for example, 13:47:12 at Hour becomes
            // 13:00:00. The Kind is preserved.
            return dateTime.AddTicks(-(dateTime.Ticks % ticksToTrim));
        }

        /// <summary>
        /// Changes the specified date time to be a time period that end at the start of the next specified resolution.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="resolution">The resolution.</param>
        /// <returns>A new date time instance at the end of the specified resolution.</returns>
        public static DateTime RoundUp(DateTime dateTime, DateTimeResolution resolution)
        {
            // Returning MaxValue unchanged also keeps the add below from overflowing at the top of
            // the range.
            if (dateTime == DateTime.MaxValue || resolution == DateTimeResolution.Tick)
            {
                return dateTime;
            }
            
            long ticksPerResolution = getTicksPerResolution(resolution);
            long ticksRemainder = dateTime.Ticks % ticksPerResolution;

            // If the ticks are already at the start of this resolution's period, there's no
            // remainder and thus no need to move forwards.
            if (ticksRemainder > 0)
            {
                long ticksToAdd = ticksPerResolution - ticksRemainder;
                return dateTime.AddTicks(ticksToAdd);
            }
            
            return dateTime;
        }

        /// <summary>
        /// Adds the specified number of resolution units to the specified date time.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="number">The number of the resolution units to add.</param>
        /// <param name="resolution">The resolution.</param>
        /// <returns>The new date time.</returns>
        public static DateTime Add(DateTime dateTime, double number, DateTimeResolution resolution)
        {
            // Fractional numbers are allowed except for Tick, where the value is rounded to a
            // whole tick count.
            switch (resolution)
            {
                case DateTimeResolution.Day:
                    return dateTime.AddDays(number);

                case DateTimeResolution.Hour:
                    return dateTime.AddHours(number);

                case DateTimeResolution.Minute:
                    return dateTime.AddMinutes(number);

                case DateTimeResolution.Second:
                    return dateTime.AddSeconds(number);

                case DateTimeResolution.Millisecond:
                    return dateTime.AddMilliseconds(number);

                case DateTimeResolution.Tick:
                    return dateTime.AddTicks(Convert.ToInt64(number));

                default:
                    throw new InvalidOperationException(string.Format(
                        "The DateTimeResolution of '{0}' is not supported by the DateTimeHelper.Add method.", resolution));
            }
        }

        /// <summary>
        /// Rounds a date time instance to the closes increment of the resolution specified.
        /// </summary>
        /// <example>"29/01/2009 13:04:00" is rounded to "29/01/2009 13:00:00" when the resolution specified is Hour.</example>
        /// <param name="dateTime">The date time value to round.</param>
        /// <param name="dateTimeResolution">The resolution of the value to round to.</param>
        /// <returns>The rounded value.</returns>
        public static DateTime RoundToNearest(DateTime dateTime, DateTimeResolution dateTimeResolution)
        {
            if (dateTimeResolution == DateTimeResolution.Tick)
            {
                return dateTime;
            }

            long ticksPerResolution = getTicksPerResolution(dateTimeResolution);

            // Check that we are not going to cause an overflow by rounding up
            DateTime tickDiff = DateTime.MaxValue.AddTicks(1 - (ticksPerResolution / 2));
            if (dateTime >= tickDiff)
            {
                return DateTime.MaxValue;
            }

            long ticksModResolution = dateTime.Ticks % ticksPerResolution;
            // Exact halves round up; for example, 13:30:00 at Hour becomes 14:00:00.
            if (ticksModResolution < ticksPerResolution / 2)
            {
                return dateTime.AddTicks(-ticksModResolution);
            }
            return dateTime.AddTicks(ticksPerResolution - ticksModResolution);
        }

        /// <summary>
        /// Tries to parse specified string.
        /// </summary>
        /// <param name="dateTime">Strnig representation of <see cref="System.DateTime"/>.</param>
        /// <param name="culture">Culture to use.</param>
        /// <returns>Parsed <see cref="System.DateTime"/> instance. If <paramref name="dateTime"/> is incorrect return <see cref="DateTime.MinValue"/>.</returns>
        public static DateTime TryParse(string dateTime, IFormatProvider culture)
        {
            // Any parse failure, including null input, gives MinValue rather than an exception, so
            // MinValue marks an invalid input.
            DateTime result;

            try
            {
                result = DateTime.Parse(dateTime, culture);
            }
            catch (Exception)
            {
                result = DateTime.MinValue;
            }

            return result;
        }
        
        /// <summary>
        /// Tries to parse specified string.
        /// </summary>
        /// <param name="dateTime">Strnig representation of <see cref="System.DateTime"/>.</param>
        /// <param name="culture">Culture to use.</param>
        /// <param name="displayFormat">Display format of datetime from DataGrid</param>
        /// <returns>Parsed <see cref="System.DateTime"/> instance. If <paramref name="dateTime"/> is incorrect return <see cref="DateTime.MinValue"/>.</returns>
        public static DateTime TryParse(string dateTime, IFormatProvider culture, string displayFormat)
        {
            DateTime result;

            // A null or empty string gives MinValue, and an empty format falls back to a
            // culture-based parse.
            if (!String.IsNullOrEmpty(dateTime))
            {
                if (!String.IsNullOrEmpty(displayFormat))
                {
                    try
                    {
                        result = DateTime.ParseExact(dateTime, displayFormat, culture);
                    }
                    catch (Exception)
                    {
                        result = DateTime.MinValue;
                    }
                }
                else
                {
                    result = DateTimeHelper.TryParse(dateTime, culture);
                }
            }
            else
            {
                result = DateTime.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Tries to format specified <see cref="System.DateTime"/> to string.
        /// </summary>
        /// <param name="dateTime"><see cref="System.DateTime"/> instance.</param>
        /// <param name="culture">Culture to use.</param>
        /// <returns>Sting representation of specified <see cref="System.DateTime"/>.</returns>
        public static string Format(DateTime dateTime, IFormatProvider culture)
        {
            return (string) ConvertHelper.ChangeType(dateTime, typeof (string), culture);
        }

        /// <summary>
        /// Tries to format specified <see cref="System.DateTime"/> to string.
        /// </summary>
        /// <param name="dateTime"><see cref="System.DateTime"/> instance.</param>
        /// <param name="culture">Culture to use.</param>
        /// <param name="displayFormat">Display format of datetime from DataGrid</param>
        /// <returns>Sting representation of specified <see cref="System.DateTime"/>.</returns>
        public static string Format(DateTime dateTime, IFormatProvider culture, string displayFormat)
        {
            string result = string.Empty;

            if (!String.IsNullOrEmpty(displayFormat))
            {
                try
                {
                    result = string.Format(culture, "{0:" + displayFormat + "}", dateTime);
                    // The parse check proves the output can be read back with the same format; if
                    // it cannot, the culture-default formatting below is used instead.
                    DateTime.ParseExact(result, displayFormat, culture);                
                }
                catch (Exception)
                {
                    result = string.Empty;
                }
            }

            if (result.Length == 0)
            {
                result = Format(dateTime, culture);
            }

            return result;
        }                
        #endregion // Public Static Methods

        #region Private Methods

        /// <summary>
        /// Returns the number of ticks in the dateTime for the specified resolution.
        /// </summary>
        /// <param name="resolution">The resolution.</param>
        /// <returns>the number of ticks in the dateTime for the specified resolution.</returns>
        private static long getTicksPerResolution(DateTimeResolution resolution)
        {
            switch (resolution)
            {
                case DateTimeResolution.Day:
                    return TimeSpan.TicksPerDay;

                case DateTimeResolution.Hour:
                    return TimeSpan.TicksPerHour;

                case DateTimeResolution.Minute:
                    return TimeSpan.TicksPerMinute;

                case DateTimeResolution.Second:
                    return TimeSpan.TicksPerSecond;

                case DateTimeResolution.Millisecond:
                    return TimeSpan.TicksPerMillisecond;

                case DateTimeResolution.Tick:
                    return 1;

                default:
                    throw new ArgumentOutOfRangeException("resolution", resolution, "The specified DateTimeResolution is not supported");
            }
        }

        #endregion //Private Methods

        #region Constructors
        static DateTimeHelper()
        {
            // MaxValue and MinValue carry Unspecified kind; these copies have the same ticks but
            // are marked Utc.
            maxValueUtc = new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc);
            minValueUtc = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);
        }
        #endregion //Constructors
    }
}
