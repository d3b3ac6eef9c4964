namespace Torleren.Platform.Logging
{
    /// <summary>
    /// Outcomes of tag operations. Callers cast them to Torleren.Platform.PSI.OperationStatus,
    /// so each number is the one of the matching status there.
    /// </summary>
    public enum OperationOutcome
    {
        PSL_S_OK = 0,                  // Succeeded
        PSL_E_IGNORE = 1,              // Failed
        PSL_E_UNKNOWN_ERROR = 2,       // Unknown
        PSL_E_BAD_ARG = 3,             // FailedInvalidValueSupplied
        PSL_E_DATA_BUFFER_FULL = 5,    // FailedResourcesUnavailable
        PSL_E_CONVERSION_FAIL = 6,     // FailedInvalidDataConversion
        PSL_E_LIMIT_FAIL = 7,          // FailedInvalidDataRange
        PSL_W_SUBMITTED = 8            // Scheduled
    }
}
