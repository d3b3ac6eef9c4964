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

        // The server's (044) names of the fields above.
        TBBF_NAME = TagName,
        TBBF_UNIT = EngUnits,
        TBBF_ENG_HIGH = EngFull,
        TBBF_ENG_LOW = EngZero,
        TBBF_RAW_HIGH = RawFull,
        TBBF_RAW_LOW = RawZero,
        TBBF_IODEVICE = Iodev,
        TBBF_DEADBAND = Deadband,
        TBBF_ADDRESS = Address,
        TBBF_OVERRIDE_MODE = OvrMode,
        TBBF_CONTROL_MODE = CtrlMode,
        TBBF_SUBSCRIPTIONS = NumSubs,
        TBBF_VALUE = Value,
        TBBF_OVERRIDE_VALUE = Override,
        TBBF_VALID = Valid,
        TBBF_ARRAY_SIZE = ArrSize,
        TBBF_BIT_WIDTH = BitWidth,
        TBBF_DATATYPE = Type,
        TBBF_CLUSTER_PATH = Cluster,

        // Fields only the server names.
        TBBF_DATASERVER = BitWidth + 1,
        TBBF_COMM,
        TBBF_DESC,
        TBBF_MAX,
        TBBF_ACCESSNAME,
        TBBF_SCALING,
        TBBF_EXTENSION,
        TBBF_SERVER_1,
        TBBF_SERVER_2,
        TBBF_CALC,
        TBBF_ERR_STATE,
        TBBF_CLUSTER_PATH_UNIQUE,
        TBBF_TRIGGER_RESET_GREATER,
        TBBF_TRIGGER_RESET_LESS,
        TBBF_TRIGGER_SET_GREATER,
        TBBF_TRIGGER_SET_LESS,
        TBBF_TRIGGER_PERIOD,
        TBBF_TRIGGER_SET_VALUE,
        TBBF_TRIGGER_RESET_VALUE,
        TBBF_TRIGGER_COUNT_LIMIT,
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
        Abort,

        // The states of the browse client (041) and server (044) sessions.
        None,
        Open,
        Opened,
        OpenFailed,
        Closed,
        Error,
        Failed,
        InTransition,
        Ready,
        Wait,
        BUSY,
        IDLE,
        FINISHED,
        READY,
    }
}
