namespace Torleren.Platform.PSI
{
    using Torleren.Platform.Logging;

    /// <summary>
    /// Each state is a distinct bit, so values can be combined and tested with bitwise masks,
    /// though the enum has no Flags attribute.
    /// </summary>
    public enum ReadWriteTagStatus
    {
        /// <summary>
        /// The read or write completion status has not been set.
        /// </summary>
        NotSet          =0,
        /// <summary>
        /// A read is currently pending.
        /// </summary>
        ReadPending     = 1 << 0,
        /// <summary>
        /// A write is currently pending. No further writes can occur until 
        /// this write completes with a WriteSuccessful or WriteFailed status. 
        /// </summary>
        WritePending    = 1 << 1,
        /// <summary>
        /// A write has succeeded. Further writes can occur.
        /// </summary>
        WriteSuccessful = 1 << 2,
        /// <summary>
        /// A write has failed. Further writes can occur.
        /// </summary>
        WriteFailed     = 1 << 3,
        ReadInProgress  = ReadPending,
        WriteInProgress = WritePending,
        WriteSucceeded  = WriteSuccessful
    }
}
