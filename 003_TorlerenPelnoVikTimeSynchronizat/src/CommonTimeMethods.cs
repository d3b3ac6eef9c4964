/*
 * Reads and sets the Windows local clock through kernel32 and converts between the SystemTime
 * layout and a FILETIME count held in a LargeInteger. SystemTimeToInt64 and Int64ToSystemTime
 * apply no time-zone offset, so local clock fields round-trip unchanged. The file also has helpers
 * for timer periods and for spotting a local time source.
 */
using System;
using System.Runtime.InteropServices;

namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// Reads and sets the local clock, and converts between its forms.
    /// </summary>
    public static class CommonTimeMethods
    {
        [DllImport("kernel32.dll")]
        private static extern void GetLocalTime(out SystemTime systemTime);

        [DllImport("kernel32.dll")]
        private static extern bool SetLocalTime(ref SystemTime systemTime);

        public static SystemTime GetLocalSystemTime()
        {
            SystemTime systemTime;
            // GetLocalTime fills every field, DayOfWeek included.
            GetLocalTime(out systemTime);
            return systemTime;
        }

        public static bool SetLocalSystemTime(SystemTime systemTime)
        {
            // The struct is passed by ref to the native call; false means the clock was not set.
            return SetLocalTime(ref systemTime);
        }

        public static LargeInteger SystemTimeToInt64(SystemTime systemTime)
        {
            // DayOfWeek is ignored here. A field out of range, such as Month 0, makes the DateTime
            // constructor throw ArgumentOutOfRangeException.
            var time = new DateTime(systemTime.Year, systemTime.Month, systemTime.Day,
                systemTime.Hour, systemTime.Minute, systemTime.Second, systemTime.Milliseconds);
            return new LargeInteger { QuadPart = time.ToFileTimeUtc() };
        }

        public static SystemTime Int64ToSystemTime(LargeInteger value)
        {
            DateTime time = DateTime.FromFileTimeUtc(value.QuadPart);
            return new SystemTime
            {
                Year = (ushort)time.Year,
                Month = (ushort)time.Month,
                DayOfWeek = (ushort)time.DayOfWeek,
                Day = (ushort)time.Day,
                Hour = (ushort)time.Hour,
                Minute = (ushort)time.Minute,
                Second = (ushort)time.Second,
                Milliseconds = (ushort)time.Millisecond
            };
        }

        /// <exception cref="OverflowException">The milliseconds do not fit an int.</exception>
        public static int MinutesToMilliseconds(int minutes)
        {
            // For example, 5 minutes gives 300000. Anything beyond ±35791 minutes exceeds int
            // range and throws.
            return checked(minutes * 60000);
        }

        /// <summary>
        /// Whether the time source names this computer: "localhost", "." or the computer's name.
        /// </summary>
        public static bool IsTimeSourceLocal(string timeSourceName)
        {
            // A null name matches none of the three checks, so it returns false. "." is compared
            // exactly.
            return String.Equals(timeSourceName, "localhost", StringComparison.OrdinalIgnoreCase)
                || timeSourceName == "."
                || String.Equals(timeSourceName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
