using System;
using System.Globalization;

namespace Torleren.Vellelia.Controls
{
    /// <summary>Parses a "sample period(s)" condition into a filter condition.</summary>
    public sealed class SamplePeriodFilterParser
    {
        #region -- SamplePeriodFilterParser --
        /// <summary>
        /// Private constructor so no instance is created; Parse is the only entry point.
        /// </summary>
        private SamplePeriodFilterParser()
        {
        }
        #endregion

        #region -- Parse --
        /// <summary>Returns a filter that represents the specified sample period.</summary>
        /// <param name="requestDuration">The duration for which to request samples or messages (1 .. n). Default is "1".</param>
        /// <param name="requestPeriodType">Range is "current", "last" or "beginning &lt;datetime UTC&gt;". Default is "current".</param>
        /// <param name="requestPeriod">The sample or message period for which to request data. Example 'hours'. Supply either this argument or the KpiPeriod.</param>
        /// <param name="kpiPeriod">The sample or message period for which to request data. Example 'Shift 1'. Supply either this argument or the RequestPeriod.</param>
        /// <exception cref="ArgumentException">Both the requestPeriod and the kpiPeriod were not specified</exception>
        /// <exception cref="ArgumentOutOfRangeException">requestPeriodType is not 'current', 'last', 'beginning' or a date time string</exception>
        /// <returns>Filter that represents the sample period</returns>
        public static string Parse(string requestDuration, string requestPeriodType, string requestPeriod, string kpiPeriod)
        {
            // A null requestPeriodType fails at Trim with a NullReferenceException before any
            // other argument is checked.
            string location = parseRequestPeriodType(requestPeriodType);
            // A duration of "1" is dropped, so "1", "hours", "current" gives "Last hours Beginning
            // current" and "3" gives "Last 3 hours Beginning current".
            string duration = requestDuration == "1" ? string.Empty : string.Format("{0} ", requestDuration);

            // An empty requestPeriod falls back to kpiPeriod, but an empty kpiPeriod passes the
            // null check and yields an empty period.
            string realRequestPeriod = requestPeriod == null || requestPeriod.Length == 0 ? kpiPeriod : requestPeriod;
            if (realRequestPeriod == null) throw new ArgumentException("Neither a KPI period or a Request period was specified");

            string stringFormat = "Last {0}{1} Beginning {2}";
            // Only "last" drops the Beginning clause; an empty type still gets "Beginning
            // current".
            if (string.Compare(requestPeriodType, "last", true) == 0) stringFormat = "Last {0}{1}";

            // Multi-word periods are single-quoted, so "Shift 1" becomes 'Shift 1'; values already
            // starting with a quote are left untouched.
            if (!realRequestPeriod.StartsWith("'") && !realRequestPeriod.StartsWith("\"") && realRequestPeriod.IndexOf(' ') >= 0)
            {
                realRequestPeriod = string.Format("'{0}'", realRequestPeriod);
            }

            return string.Format(stringFormat, duration, realRequestPeriod, location);
        }
        #endregion

        #region -- Support --
        private static string parseRequestPeriodType(string requestPeriodType)
        {
            requestPeriodType = requestPeriodType.Trim();
            if (requestPeriodType.Length == 0) return "current";  // default value
            if (string.Compare(requestPeriodType, "current", true) == 0 || string.Compare(requestPeriodType, "last", true) == 0)
            {
                // Returns the caller's casing, so "CURRENT" is emitted as "CURRENT".
                return requestPeriodType;  // well-known values
            }

            DateTime beginning;
            try
            {
                if (requestPeriodType.ToLower().StartsWith("beginning"))
                {
                    // extract the date time portion
                    int startIndex = "beginning".Length + 1;
                    // Skips "beginning" plus one separator; "beginning" with nothing after it
                    // throws ArgumentOutOfRangeException from Substring, not the FormatException
                    // path.
                    string value = requestPeriodType.Substring(startIndex);
                    // Dates after "beginning" are read as invariant and kept in UTC, while bare
                    // dates are read in the current culture and shifted to UTC.
                    beginning = DateTime.Parse(value, CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                }
                else
                {
                    // assume it's a datetime and attempt to parse that
                    // result may be in local timezone so convert to UTC
                    beginning = DateTime.Parse(requestPeriodType, CultureInfo.CurrentCulture)
                        .ToUniversalTime();
                }
            }
            catch (FormatException)
            {
                // Only FormatException is translated here; other parse failures propagate
                // unchanged.
                throw new ArgumentOutOfRangeException(
                    "value",
                    requestPeriodType,
                    "RequestPeriodType must be either 'current', 'last', 'beginning UTCDate' or a valid date");
            }

            // format it
            return formatDateTime(beginning);
        }

        private static string formatDateTime(DateTime value)
        {
            // Midnight values print as a long date only, otherwise as full date and time, both
            // quoted with the invariant culture.
            if (value.Hour == 0 && value.Minute == 0 && value.Second == 0 && value.Millisecond == 0)
            {
                // just use date portion, since the time is 0
                return string.Format(CultureInfo.InvariantCulture, "\"{0:D}\"", value);
            }
            else
            {
                // use date/time portion
                return string.Format(CultureInfo.InvariantCulture, "\"{0:F}\"", value);
            }
        }
        #endregion
    }
}
