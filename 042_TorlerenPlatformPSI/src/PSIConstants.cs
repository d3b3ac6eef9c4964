namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Named status and substatus values used by datasource servers.
    /// </summary>
    public static class PSIConstants
    {
        /// <summary>
        /// General write statuses.
        /// </summary>
        public static class StatusIdGeneral
        {
            public static class Value
            {
                public const OperationStatus Success = OperationStatus.Succeeded;
                public const OperationStatus WarningGeneralWriteProblem = OperationStatus.WarningGeneralWriteProblem;
                public const OperationStatus BadAccessDenied = OperationStatus.FailedUnauthorizedOperation;
                public const OperationStatus BadDeviceUnderExternalControl = OperationStatus.FailedUpdateControlInhibit;
                public const OperationStatus BadInvalidData = OperationStatus.FailedInvalidValueSupplied;
                public const OperationStatus BadInvalidTag = OperationStatus.FailedInvalidTag;
                public const OperationStatus BadValueType = OperationStatus.InvalidValueType;
            }
        }

        /// <summary>
        /// Substatus numbers of an uncertain quality.
        /// </summary>
        public static class QualitySubstatusUncertain
        {
            public static class Value
            {
                /// <summary>
                /// The value lies outside the engineering range.
                /// </summary>
                public const byte OutOfRange = (byte)global::Torleren.Platform.PSI.QualitySubstatusUncertain.EngUnitsExceeded;
            }
        }
    }

    /// <summary>
    /// Substatus numbers that clients give to a quality they build themselves.
    /// </summary>
    public enum TagSubStatus : ushort
    {
        NonSpecific = 0,

        /// <summary>
        /// The value lies outside the engineering range (QualitySubstatusUncertain.EngUnitsExceeded).
        /// </summary>
        EuUnits = 5,
    }

    /// <summary>
    /// Substatus numbers of a bad quality, by the names the datasource kit uses.
    /// </summary>
    public enum ExtendedQuality : byte
    {
        /// <summary>
        /// QualitySubstatusBad.ConfigurationError.
        /// </summary>
        BadConfigError = 1,

        /// <summary>
        /// QualitySubstatusBad.NotConnected.
        /// </summary>
        BadNoCommunication = 2,
    }
}
