using System;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// A utility class used for throttling high frequency log messages
    /// </summary>
    public sealed class MessageThrottle
    {
        #region Data Members

        /// <summary>
        /// The full throttle time
        /// </summary>
        private TimeSpan _fullThrottle;

        /// <summary>
        /// The lean throttle time
        /// </summary>
        private TimeSpan _leanThrottle;

        /// <summary>
        /// The first output
        /// </summary>
        private DateTime _firstOutput;

        /// <summary>
        /// The last output
        /// </summary>
        private DateTime _lastOutput;

        #endregion

        #region MessageThrottle

        /// <summary>
        /// Initializes the MessageThrottle class
        /// </summary>
        /// <param name="fullThrottle">A time period in which the throttling of trace output will be very strict</param>
        /// <param name="leanThrottle">A elapsed time in which at least one trace output is allowed</param>
        public MessageThrottle(TimeSpan fullThrottle, TimeSpan leanThrottle)
        {
            // Duration makes both periods non-negative, so a negative argument behaves like its
            // absolute value.
            _fullThrottle = fullThrottle.Duration();
            _leanThrottle = leanThrottle.Duration();
            // MinValue marks that nothing has been output yet; the first call replaces it with the
            // current time.
            _firstOutput = DateTime.MinValue;
            _lastOutput = DateTime.MinValue;
        }

        #endregion

        #region ShouldOutput

        /// <summary>
        /// Determines if output should be written out based on the current settings
        /// </summary>
        public bool ShouldOutput()
        {
            bool shouldOutput = false;

            DateTime now = DateTime.UtcNow;

            if (_firstOutput == DateTime.MinValue)
            {
                _firstOutput = now;
            }

            // Throttling for leanThrottle is start by the end of the fullThrottle period.
            if ((now - _firstOutput <= _fullThrottle) || (now - _lastOutput >= _leanThrottle))
            {
                _lastOutput = now;
                shouldOutput = true;
            }

            return shouldOutput;
        }

        #endregion
    }
}
