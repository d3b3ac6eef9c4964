namespace Torleren.Platform.Scheduling.Definitions
{
    #region Enumerations

    /// <summary>
    /// Specifies the types of schedule entries to retrieve
    /// </summary>
    public enum ScheduleEntryType
    {
        /// <summary>
        /// Will retrieve configured schedule entries defined by the schedule configuration
        /// </summary>
        Config,

        /// <summary>
        /// Will retrieve runtime schedule entries. These are entries that have transpired with time.
        /// </summary>
        Runtime,
    }
    #endregion
}
