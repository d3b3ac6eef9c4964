using System;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// The codes are stored as ushort, so every value must fit in 0 to 65535. Zero means success.
    /// Error codes run in sequence from 2001, and 2000 is not used. LastBatch is set apart at 3000
    /// because it marks the final batch of results and is not a failure. Code that checks whether a
    /// result is an error should not simply test for a nonzero value, because LastBatch would then
    /// count as an error. Add new error codes after 2012 and below 3000 so they stay in the error
    /// block. Do not renumber existing values, since the numbers themselves are the codes that get
    /// reported. InvalidSessionOperation and Pending both concern the session's state.
    /// NoServerSessions and NoClusters leave the client session unusable, and NoClusters leaves it
    /// in the Abort state. ReadBeforeTheFirst and ReadPastTheLast report a row position outside the
    /// result set.
    /// </summary>
    public enum TagBrowseError : ushort
    {
        /// <summary>
        /// No Error
        /// </summary>
        /// <name>TagBrowseError.NoError</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        NoError = 0,

        /// <summary>
        /// The IO Server went offline
        /// </summary>
        /// <name>TagBrowseError.IOServerDisconnection</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        IOServerDisconnection = 2001,

        /// <summary>
        /// One or more operations where attempted on the session with an incorrect state
        /// </summary>
        /// <name>TagBrowseError.InvalidSessionOperation</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        InvalidSessionOperation = 2002,

        /// <summary>
        /// An invalid browsing field was configured
        /// </summary>
        /// <name>TagBrowseError.InvalidBrowsingField</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        InvalidBrowsingField = 2003,

        /// <summary>
        /// An invalid browsing filter/query was applied.
        /// </summary>
        /// <name>TagBrowseError.InvalidBrowsingFilter</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        InvalidBrowsingFilter = 2004,

        /// <summary>
        /// An invalid sort order was applied on one of the browsing fields.
        /// </summary>
        /// <name>TagBrowseError.InvalidSortOrder</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        InvalidSortOrder = 2005,

        /// <summary>
        /// The same io server was reconfigured with inconsistent name, type or mapping.
        /// </summary>
        /// <name>TagBrowseError.InconsistentIOServerConfiguration</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        InconsistentIOServerConfiguration = 2006,

        /// <summary>
        /// Attempted to read a row prior to the first row
        /// </summary>
        /// <name>TagBrowseError.ReadBeforeTheFirst</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        ReadBeforeTheFirst = 2007,

        /// <summary>
        /// Attempted to read a row past the last row
        /// </summary>
        /// <name>TagBrowseError.ReadPastTheLast</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        ReadPastTheLast = 2008,

        /// <summary>
        /// Session Busy, please try again later.
        /// </summary>
        /// <name>TagBrowseError.Pending</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        Pending = 2009,

        /// <summary>
        /// General exception
        /// </summary>
        /// <name>TagBrowseError.Exception</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        Exception = 2010 ,

        /// <summary>
        /// The client session in invalid, because there is not active server session.
        /// </summary>
        /// <name>TagBrowseError.NoServerSessions</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        NoServerSessions = 2011,

        /// <summary>
        /// The user has attempted to use the selected filter but there are no selected clusters.
        /// The client session will be in an abort state as a result.
        /// </summary>
        /// <name>TagBrowseError.NoClusters</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        NoClusters = 2012,

        /// <summary>
        /// The result delivered in the last result batch.
        /// </summary>
        /// <name>TagBrowseError.LastBatch</name>
        /// <languages>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang></lang>
        /// <lang await="no"></lang>
        /// </languages>
        LastBatch = 3000,

        // Other callers' names for success and for the errors above.
        None = NoError,
        NONE = NoError,
        OK = NoError,
        TB_ERR_OK = NoError,
        TagBrowsingOK = NoError,
        TBE_SUCCESS = NoError,
        TB_ERR_FIELDS = InvalidBrowsingField,
        TB_ERR_FILTER = InvalidBrowsingFilter,
        TB_ERR_SORT = InvalidSortOrder,

        // Errors of the browse client and server sessions.
        ConnectionClosed = 2013,
        ConnectionLost,
        Internal,
        InvalidOperationState,
        NoMoreRecord,
        NoRecord,
        OperationFailedNone,
        OperationFailedSessionNotConnected,
        ServersNotAvailable,
        SessionStateErrorPending,
        TagBrowseProxyError,
        TBE_ERROR_END_RECORD,
        TBE_ERROR_NORECORD,
        TagBrowsingErrExecuteTaskException,
        TagBrowsingErrNextBatchNotAvailable,
        TagBrowsingWrnNoSessionFurtherToProcess
    }
}
