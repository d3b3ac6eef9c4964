namespace Torleren.Common
{
    /// <summary>
    /// Describes the time zone display option enumerator.
    /// </summary>
    public enum TimeZoneDisplayOption
    {
        /// <summary>
        /// The local time zone.
        /// </summary>
        Local,

        /// <summary>
        /// The Universal Coordinated Time (UTC) time zone.
        /// </summary>
        Utc,

        /// <summary>
        /// The specified time zone.
        /// </summary>
        Specific
    }
}
