namespace Torleren.Platform.Scheduling.Definitions
{
    /// <summary>
    /// Operation errors
    /// </summary>
    public enum Error
    {
        /// <summary>No error</summary>
        NoError = 0,
        /// <summary>Generic error</summary>
        GeneralError = 1,
        /// <summary>The schedule Id is unknown</summary>
        UnknownScheduleIdError = 2,
        /// <summary>Failed to persist</summary>
        PersistError = 3,
        /// <summary>Unknown resource</summary>
        UnknownResource = 4,
        /// <summary>Invalid resource operating mode</summary>
        InvalidResourceOperatingMode = 5,
        /// <summary>Invalid resource DR mode</summary>
        InvalidResourceDRMode = 6,
        /// <summary>Unknown state associated with resource</summary>
        UnknownState = 7,
        /// <summary>Requested state is not in manual mode</summary>
        ResourceNotInManualMode = 8,
        /// <summary>The resource is currently in manual inherited mode</summary>
        ResourceInManualInheritedMode = 9,
        /// <summary>Invalid recurrence values</summary>
        InvalidRecurrence = 10,
        /// <summary>Invalid timestamp values</summary>
        InvalidTimestamp = 11,
        /// <summary>A value already exists in the collection</summary>
        ValueAlreadyExistsInCollection = 12,
        /// <summary>An error for acting on a collection using an unknown value</summary>
        UnknownValue = 13,
        /// <summary>An error for acting on a collection using an unknown key</summary>
        UnknownKey = 14,
        /// <summary>Resource property is no valid</summary>
        InvalidResourceProperty = 15,
        /// <summary>Schedule type is not valid for operation</summary>
        InvalidScheduleEntryType = 16,
        /// <summary>
        /// A peer server is not available
        /// </summary>
        PeerServerNotAvailable = 17,
        /// <summary>No error (the name the platform host uses)</summary>
        Ok = NoError,
        /// <summary>Errors of adding data, as the platform host (046) names and converts them</summary>
        AddDataFactoryNotInitialisedAction = 18,
        AddResourceCannotAddDataAction = 19,
        AddResourceDataFactoryNotInitalisedAction = 20,
        AddResourceDupKeyAction = 21,
        AddResourceResourceInvalidAction = 22,
        AddScheduleAlreadyContainsScheduleAction = 23,
        AddScheduleCurrentScheduleSynchroniseFailedAction = 24,
        AddScheduleInvalidResourceAction = 25,
        AddScheduleNewScheduleSynchroniseFailedAction = 26,
        AddScheduleParseResourceScheduleFailedAction = 27,
        AddScheduleResourceNotInitialisedAction = 28,
        AddScheduleResultNotSetAction = 29,
        AddScheduleToIgoreEmptyScheduleAction = 30,
        AddScheduleUnspecifiedError = 31,
        AddScheduleXmlException = 32,
        AddStateActionNull = 33,
        AddStateCommandIsRunningAction = 34,
    }
}
