namespace Torleren.Common
{
    /// <summary>
    /// Represents Vellelia build types.
    /// </summary>
    public enum BuildType
    {
        /// <summary>
        /// A software release build.
        /// </summary>
        Release,

        /// <summary>
        /// A nightly build of the software.
        /// </summary>
        Nightly
    }

    /// <summary>
    /// Members are declared from coarsest to finest, so their underlying values rise with
    /// precision: Day is 0 and Tick is 5.
    /// </summary>
    public enum DateTimeResolution
    {
        /// <summary>
        /// Showing Date from date time
        /// </summary>
        Day,
        /// <summary>
        /// Showing Date and Hour from date time
        /// </summary>
        Hour,
        /// <summary>
        /// Showing Date, Hour and Mins from date time
        /// </summary>
        Minute,
        /// <summary>
        /// Showing Date, Hour, Mins and Seconds from date time
        /// </summary>
        Second,
        /// <summary>
        /// Showing Date, Hour, Mins and MilliSeconds from date time
        /// </summary>
        Millisecond,
        /// <summary>
        /// Showing Date, Hour, Mins and Ticks from date time
        /// </summary>
        Tick
    }
}
