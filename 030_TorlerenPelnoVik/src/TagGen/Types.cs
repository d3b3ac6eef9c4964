namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Levels are spaced numbers, so they can be compared as a threshold; None is 0.
    /// </summary>
    public enum LogLevel : byte
    {
        None    = 0,
        Error   = 3,
        Summary = 5,
        Details = 10,
        Info    = 12,
        Verbose = 15,
        Extended = 20
    }   
    // We are allowing only one mode per instance
    // To support multiple modes call the run task once per mode
    public enum ProcessMode
    {
        /// <summary>
        /// Only one mode applies per run, so combining modes takes several calls to Run.
        /// </summary>
        Add,
        Merge,
        Delete,
        Unlink,
        MergeXor
    }

}
