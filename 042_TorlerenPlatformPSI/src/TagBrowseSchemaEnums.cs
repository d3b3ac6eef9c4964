using System;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Identifiers for the TagBrowse schema fields
    /// </summary>
    public enum TagBrowseFieldId
    {
        /// <summary>
        /// Only Cluster has an explicit value. Every later member takes the previous value plus
        /// one, so Iodev is 1 and BitWidth is 37. Inserting or reordering a member shifts the
        /// numbers of all the members after it.
        /// </summary>
        Cluster = 0,
        Iodev,
        TagName,
        Address,
        Type,
        RawZero,
        RawFull,
        EngZero,
        EngFull,
        EngUnits,
        Format,
        Deadband,
        Comment,
        LogUnit,
        NetUnit,
        Equipment,
        OvrMode,
        CtrlMode,
        NumSubs,
        Value,
        Field,
        Override,
        Valid,
        Status,
        FullName,
        ArrSize,
        ScaledType,
        Historian,
        Item,
        Custom1,
        Custom2,
        Custom3,
        Custom4,
        Custom5,
        Custom6,
        Custom7,
        Custom8,
        BitWidth,
        /// <summary>
        /// DefaultSort is fixed at 100, away from the sequential field ids, so adding fields after
        /// BitWidth does not change it. It stays clear as long as there are fewer than 100 fields.
        /// </summary>
        DefaultSort = 100            
    }
    /// <summary>
    /// The provider uses this to keep sessions updated
    /// </summary>
    public enum TagBrowseSessionState
    {
        /// <summary>
        /// Invalid is zero, so it is the default state of any state variable that was never
        /// assigned.
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// Populating, do not remove.
        /// </summary>
        Busy,
        /// <summary>
        /// At least one result available.
        /// </summary>
        Valid,
        /// <summary>
        /// A system error has occurred.
        /// Remove and advise client to repeat search.
        /// </summary>
        Abort
    }
}
