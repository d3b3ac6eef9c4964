namespace Torleren.Common
{
    using System;

    /// <summary>
    /// This class allows timings around specific activities
    /// to be recorded within the diagnostics module.
    /// </summary>
    public sealed class TimerDiagnostic
    {
        /// <summary>
        /// Time the timing was started.
        /// </summary>
        private readonly DateTime startTime;

        /// <summary>
        /// Description of the diagnostic timing.
        /// </summary>
        private readonly string timingName;

        /// <summary>
        /// Category of the diagnostic timing that can optionally be excluded
        /// from collection.
        /// </summary>
        private readonly string diagnosticCategory;

        /// <summary>
        /// Create a diagnostic timing and record when it started.
        /// </summary>
        /// <param name="diagnosticCategory">Category of the diagnostic</param>
        /// <param name="timingName">Description of what part of the code is being timed</param>
        public TimerDiagnostic (string diagnosticCategory, string timingName)
        {
            ArgumentCheck.IsNotNullOrEmpty (diagnosticCategory, "diagnosticCategory");
            ArgumentCheck.IsNotNullOrEmpty (timingName, "timingName");
           
            this.timingName = timingName;
            this.diagnosticCategory = diagnosticCategory;

            // Record when the timing started.
            this.startTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Calculate the time elapsed between two tick values.
        /// A negative difference is treated as zero.
        /// </summary>
        /// <param name="startTicks">Start time to calculate from</param>
        /// <param name="stopTicks">End time to calculate to</param>
        /// <returns>TimeSpan representing the time elapsed</returns>
        public static TimeSpan CalcTimeSpan (long startTicks, long stopTicks)
        {
            long span = stopTicks - startTicks;
            // A stop before the start, such as from clock adjustment, gives zero instead of a
            // negative span; start 500 and stop 200 yields TimeSpan.Zero.
            span = Math.Max (0, span);

            TimeSpan timespan = new TimeSpan (span);

            return timespan;
        }
    }
}
