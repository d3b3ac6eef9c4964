using System;
using System.CodeDom.Compiler;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Defines the property IDs supported by the Torleren PSI.
    /// Range of IDs 1-512 is reserved for PSI properties.
    /// </summary>
    [Serializable]
    public enum PropertyId : ushort
    {
        /// <summary>
        /// The data type of the tag value.
        /// </summary>
        Type = 1,

        /// <summary>
        ///	The current value of the tag (note that this may be a display value and not the actual value)
        /// </summary>
        Value = 2,

        /// <summary>
        /// The validity of the tag value.
        /// </summary>
        Quality = 3,

        /// <summary>
        /// The timestamp of the tag value in UTC format
        /// NOTE: number of seconds since the Jan 1 1970 EPOCH in UTC format
        /// </summary>
        Timestamp = 4,

        /// <summary>
        /// The access rights for the user of the tag
        /// </summary>
        Rights = 5,

        /// <summary>
        /// The scanning or polling rate of the tag in ms. This needs to be paired with the Deadband property.
        /// </summary>
        ScanRate = 6,

        /// <summary>
        /// Indicates the amount the tag must change in value before the client is notified. This needs to be paired with the ScanRate property.
        /// </summary>
        Deadband = 50,

        /// <summary>
        /// The engineering unit typically required for trending.
        /// </summary>
        Units = 100,

        /// <summary>
        /// The tag description as would be seen within the SCADA.
        /// </summary>
        Description = 101,

        /// <summary>
        /// The tag range high value as defined in the SCADA.
        /// </summary>
        EngUnitsHigh = 102,

        /// <summary>
        /// The tag range low value as defined in the SCADA.
        /// </summary>
        EngUnitsLow = 103,

        /// <summary>
        /// The range high value for gauge display. Automatically scaled to engineering unit from percent range values.
        /// </summary>
        RangeHigh = 104,

        /// <summary>
        /// The range low value for gauge display. Automatically scaled to engineering unit from percent range values.
        /// </summary>
        RangeLow = 105,

        /// <summary>
        /// The close string value representing a binary tag value
        /// </summary>
        Close = 106,

        /// <summary>
        /// The open string value representing a binary tag value
        /// </summary>
        Open = 107,

        /// <summary>
        /// The timezone used by the driver when creating the timestamp in UTC format. This may be used if values in the past are buffred up and the driver time changes vs UTC time.
        /// </summary>
        Timezone = 108,

        /// <summary>
        /// The driver/cluster/device name in which this tag refers to.
        /// </summary>
        NetworkNumber = 109,

        /// <summary>
        /// The address of the Torleren tag (defined as NetworkNumber, Cluster, IOArea, IODevice, Tag).
        /// </summary>
        Address = 5001,

        /// <summary>
        /// The internal Torleren tag handle.
        /// </summary>
        TagHandle = 5002,

        /// <summary>
        /// The display format of the tag (Also known as TagFormat in the SCADA API). This needs to be paired with FormatWidth and FormatDecPlaces.
        /// </summary>
        Format = 5003,

        /// <summary>
        /// The display format width of the tag (Also known as TagFormat in the SCADA API). This needs to be paired with Format and FormatDecPlaces.
        /// </summary>
        FormatWidth = 5004,

        /// <summary>
        /// The display number of decimal places (Also known as TagFormat in the SCADA API)
        /// </summary>
        FormatDecPlaces = 5005,

        /// <summary>
        /// The size of the array. This will be zero (0)for non-array tags.
        /// </summary>
        ArraySize = 5006,

        /// <summary>
        /// The Bit Width of the data value.
        /// </summary>
        /// <remarks>
        /// For most tag types this will represent the maximum width available for storing a value
        /// of this type. For example, an Integer has a width of 32 bits, a Float has a width of 32 bits etc.
        /// For array type tags, this will define the width of an individual array element (because arrays can have an unlimited size).
        /// </remarks>
        DataBitWidth = 5007,

        /// <summary>
        /// The percent range high value for gauge display
        /// </summary>
        PercentRangeHigh = 5008,

        /// <summary>
        /// The percent range low value for gauge display
        /// </summary>
        PercentRangeLow = 5009,

        // Other callers' names for the properties above.
        DataType = Type,
        /// <summary>
        /// Aliases share a value with the member they name. Enum.ToString on such a value may print
        /// any of the names, and a switch cannot list two aliases of one value as separate cases.
        /// </summary>
        EngineeringUnits = Units,
        TagUnit = Units,
        EngineeringFull = EngUnitsHigh,
        EngineeringZero = EngUnitsLow,
        TagEngHigh = EngUnitsHigh,
        TagEngLow = EngUnitsLow,
        EngRangeHigh = EngUnitsHigh,
        EngRangeLow = EngUnitsLow,
        PSI_PROP_SCALING_ENG_HIGH = EngUnitsHigh,
        PSI_PROP_SCALING_ENG_LOW = EngUnitsLow,
        PSI_PROP_SCALING_PERCENT_HIGH = PercentRangeHigh,
        PSI_PROP_SCALING_PERCENT_LOW = PercentRangeLow,
        EngineeringDeadband = Deadband,
        TagDeadband = Deadband,
        PSI_PROP_VALUE_DEADBAND = Deadband,
        PSI_PROP_PRECISION = FormatDecPlaces,
        PSI_PROP_FORMAT_STRING = Format,
        TagDescription = Description,
        TagAddress = Address,

        // Properties of tag definitions and tag browsing.
        RawZero = 5010,
        RawFull = 5011,
        TagRawLow = RawZero,
        TagRawHigh = RawFull,
        PSI_PROP_SCALING_RAW_LOW = RawZero,
        PSI_PROP_SCALING_RAW_HIGH = RawFull,
        /// <summary>
        /// Members from here on are numbered implicitly: PermanentRangeLow is 5013, Comment 5017
        /// and Custom8 5045. A member inserted between them renumbers every later one, so new
        /// members go at the end.
        /// </summary>
        PermanentRangeHigh = 5012,
        PermanentRangeLow,
        SCALHigh,
        SCALLow,
        DeviceSpecificDeadbandValue,
        Comment,
        Equipment,
        Historian,
        Item,
        LogUnit,
        NetUnit,
        TagAccessName,
        TagExtension,
        TagIODevice,
        TagMax,
        TagScaling,
        TagServer1,
        TagServer2,
        TagTrigResetGreater,
        TagTrigResetLess,
        TagTrigSetGreater,
        TagTrigSetLess,
        TagTrigPeriod,
        TagTrigSetValue,
        TagTrigResetValue,
        TagTrigCountLimit,
        Custom1,
        Custom2,
        Custom3,
        Custom4,
        Custom5,
        Custom6,
        Custom7,
        Custom8,
    }

    /// <summary>
    /// Defines the attribute IDs supported by the Torleren PSI.
    /// This represents settings an application can specify when using Torleren PSI services.
    /// </summary>
    public enum AttributeId : ushort
    {
        PollRate = 1,
        Deadband = 2,
        ScalingMode = 3,
        CheckRange = 4,
        LocalWrite = 5,
        RoundToFormat = 6,
        RegionalFormat = 7,
        ElementName = 8,
        LightSubscriptionMode = 9,
        ItemName = 10,
        ClientSubscriptionMode = 11,
        /// <summary>
        /// These are aliases of Deadband (2) and ScalingMode (3), not new attributes.
        /// </summary>
        PSI_ATTR_DEADBAND = Deadband,
        PSI_ATTR_SCALING_MODE = ScalingMode,
        /// <summary>
        /// PSI_ATTR_VALUECONTEXT_RAW sets 12 and the rest count on from it: PSI_ATTR_VALUE_BLOCKING
        /// is 13, through ValueImportance at 18.
        /// </summary>
        PSI_ATTR_VALUECONTEXT_RAW = 12,
        PSI_ATTR_VALUE_BLOCKING,
        DoLookupName,
        PeerId,
        ReportChangesOnly,
        UpdatePeriod,
        ValueImportance,
    }


    /// <summary>
    /// Operation status is used when an operation can return some success information about an item.
    /// </summary>
    [Serializable]
    public enum OperationStatus
    {
        /// <summary>
        /// The operation/transaction was successful.
        /// </summary>
        Succeeded = 0,

        /// <summary>
        /// The operation/transaction failed. Additional information may be available in the result or value.
        /// </summary>
        Failed,

        /// <summary>
        /// The operation/transaction was not completed or failed with unknown resaon. The value may be cleared.
        /// </summary>
        Unknown,

        /// <summary>
        /// The operation/transaction failed due to an invalid value. The value of the tag was not set.
        /// </summary>
        FailedInvalidValueSupplied,

        /// <summary>
        /// The operation/transaction failed because the tag was OutOfService.
        /// </summary>
        FailedTagOutOfService,

        /// <summary>
        /// The operation/transaction failed because critical communications resources are unavailable (e.g. insufficient disk space).
        /// </summary>
        FailedResourcesUnavailable,

        /// <summary>
        /// The operation/transaction failed because the value could not be converted to the desired tag type.
        /// For Example, writing a string such as "shalala' to an INT tag."
        /// </summary>
        FailedInvalidDataConversion,

        /// <summary>
        /// The operation/transaction failed because the value written to the tag is outside the tag range.
        /// </summary>
        FailedInvalidDataRange,

        /// <summary>
        /// The operation/transaction has been scheduled for a future execution. Nothing has been done with the tag at the
        /// time of the request so the value and quality is the original value prior to the initial request.
        /// </summary>
        /// <remarks>
        /// The qualities which may be seen are as follows depending on the type of request that was issued; Failed_Invalid_DataConversion,
        /// Failed_Invalid_DataRange, Failed_Invalid_ValueSupplied, Failed_No_ClusterSpecified, Failed_ClusterNotFound, Failed_ClusterDisabled,
        ///	Failed_Comm_NotInit, Failed_Comm_Bad, Failed_NotConnected, Failed_ResolveTimeout, Failed_Out_Of_Service, Failed_Unit_Offline,
        ///	Failed_Comm_Failure,
        /// Unchanged
        /// </remarks>
        Scheduled,

        /// <summary>
        /// The operation/transaction failed because the cluster associated with the tags address is disabled.
        /// </summary>
        FailedClusterDisabled,

        /// <summary>
        /// The operation/transaction failed because the cluster associated with the tag could not be found.
        /// </summary>
        FailedClusterNotFound,

        /// <summary>
        /// The operation/transaction failed because communications with the remote device have not been initialized.
        /// </summary>
        FailedCommNotInit,

        /// <summary>
        /// The operation/transaction failed because communications with the remote device has failed.
        /// </summary>
        FailedCommBad,

        /// <summary>
        /// The operation/transaction failed because communications with the remote device was not completed in a timely manner.
        /// </summary>
        FailedNotConnected,

        /// <summary>
        /// The operation/transaction failed because name resolution to retrieve the tag details did not complete in a timely manner.
        /// </summary>
        FailedResolveTimeout,

        /// <summary>
        /// The operation/transaction failed because the target tag is out of service.
        /// </summary>
        FailedOutOfService,

        /// <summary>
        /// The operation/transaction failed because the tag cluster was not specified to a Torleren server for address resolution.
        /// </summary>
        FailedNoClusterSpecified,

        /// <summary>
        /// The operation/transaction failed because the unit processing for the tag was off line.
        /// </summary>
        FailedUnitOffline,

        /// <summary>
        /// The operation/transaction failed because communications with the remote device failed.
        /// </summary>
        FailedCommFailure,

        /// <summary>
        /// The operation/transaction failed because the tag is invalid.
        /// </summary>
        FailedInvalidTag,

        /// <summary>
        /// The operation/transaction failed because there were too many devices attached for the request.
        /// </summary>
        FailedTooManyDevicesAttached,

        /// <summary>
        /// The operation/transaction failed because the target tag is not readable.
        /// </summary>
        FailedTagIsNotReadable,

        /// <summary>
        /// The operation/transaction failed because the the user did not have sufficient authorization to perform the requested operation.
        /// </summary>
        FailedUnauthorizedOperation,

        /// <summary>
        /// The operation/transaction failed because the target tag value was invalid.
        /// </summary>
        FailedInvalidTagValue,

        /// <summary>
        /// The operation/transaction failed because an invalid array index was given.
        /// </summary>
        FailedArrayIndexOutOfRange,

        /// <summary>
        /// The operation/transaction failed because the server received an update for an array element that it does not know about.
        /// </summary>
        FailedUpdateForUnknownElementReceived,

        /// <summary>
        /// The operation/transaction failed because the server received an update for an array element that is Read Only.
        /// </summary>
        FailedUpdateForReadOnlyElement,

        /// <summary>
        /// The operation/transaction failed because the server received an update for an array element that is Control Inhibited.
        /// </summary>
        FailedUpdateControlInhibit,

        /// <summary>
        /// The operation/transaction failed because the server received an array element item update for an array that has an invalid type (it is not an array).
        /// </summary>
        FailedUpdateInvalidDataType,

        /// <summary>
        /// The operation/transaction failed because the specified tag was local to this LAN, and could not be modified.
        /// </summary>
        FailedInvalidOperationForLocalTags,

        // The names below come from other callers. Those that mean one of the statuses above
        // share its value; the others are statuses of their own.
        Success = Succeeded,
        /// <summary>
        /// Success, Successful and Good all equal Succeeded (0), so a success test needs only one
        /// of them. Enum.ToString on 0 may print any of the four names.
        /// </summary>
        Successful = Succeeded,
        Good = Succeeded,
        Failure = Failed,
        Error = Failed,
        UnknownError = Unknown,
        CommsBad = FailedCommBad,
        CommsNotInit = FailedCommNotInit,
        ClusterDisabled = FailedClusterDisabled,
        ClusterNotFound = FailedClusterNotFound,
        NoClusterSpecified = FailedNoClusterSpecified,
        InvalidTag = FailedInvalidTag,
        /// <summary>
        /// OutOfService means FailedOutOfService (15), not FailedTagOutOfService (4); the two are
        /// distinct statuses.
        /// </summary>
        OutOfService = FailedOutOfService,
        IndexOutOfRange = FailedArrayIndexOutOfRange,
        ConversionError = FailedInvalidDataConversion,
        /// <summary>
        /// SessionDisconnected shares its value with FailedNotConnected (13).
        /// </summary>
        SessionDisconnected = FailedNotConnected,
        NoPermission = FailedUnauthorizedOperation,
        /// <summary>
        /// The statuses above are numbered implicitly from Succeeded at 0, so
        /// FailedInvalidOperationForLocalTags is 29. Anchoring here puts TagNotFound at 30, and the
        /// list runs on to Timeout at 58. A status inserted anywhere above shifts these values as
        /// well.
        /// </summary>
        TagNotFound = FailedInvalidOperationForLocalTags + 1,
        TypeMismatch,
        InvalidValueType,
        AddressOutOfRange,
        NoArraySupport,
        PSIElementNotSupported,
        PSIParameterOutOfRange,
        WarningGeneralWriteProblem,
        WriteRejected,
        ObjectOffLine,
        InvalidProperty,
        InvalidParameter,
        TagNameTooLong,
        InvalidTableName,
        ObjectDoesNotExist,
        ExceedLimit,
        OutOfRange,
        UserDoesNotExist,
        DuplicateName,
        IOAddressTooLong,
        LocationNameTooLong,
        RangeExceedLimit,
        DescTooLong,
        ExpressionTooLong,
        QuotaExceeded,
        BadArray,
        OperatorUnacknowledged,
        CommentTooLong,
        Timeout,
    }

    /// <summary>
    /// Shutdown mode for the Connectors RunLight method
    /// </summary>
    [Flags]
    public enum ConnectorShutdownMode
    {
        /// <summary>
        /// Wait untill all callbacks have completed before stopping
        /// </summary>
        WaitForCompletion = 1,
        /// <summary>
        /// Discard all callbacks
        /// </summary>
        DiscardAllNotifications = 2,
        /// <summary>
        /// Discard all data callbacks
        /// </summary>
        DiscardDataNotifications = 4,
        /// <summary>
        /// Discard all property callbacks
        /// </summary>
        DiscardPropertyNotifications = 8,
        /// <summary>
        /// Discard all read completion callbacks
        /// </summary>
        DiscardReadAsyncNotifications = 16,
        /// <summary>
        /// Discard all write completion callbacks
        /// </summary>
        DiscardWriteAsyncNotifications = 32,
        /// <summary>
        /// CancelAllDatasourceOperations (64) is a bit of its own, not the OR of the four Cancel
        /// bits below (1920). Likewise, DiscardAllNotifications (2) is not the OR of the four
        /// Discard bits (60). HasFlag on a specific bit is false when only the matching All bit is
        /// set.
        /// </summary>
        CancelAllDatasourceOperations = 64,
        CancelDatasourceSynchronousReads = 128,
        CancelDatasourceAsynchronousReads = 256,
        CancelDatasourceSynchronousWrites = 512,
        CancelDatasourceAsynchronousWrites = 1024,
        Graceful = 2048,
        /// <summary>
        /// Each member must stay a single bit; the next free one is 8192. No member is 0, so
        /// default(ConnectorShutdownMode) has no name.
        /// </summary>
        DisconnectOnly = 4096,
    }

    /// <summary>
    /// Shutdown mode for the Datasource RunLight method
    /// </summary>
    [Flags]
    public enum DatasourceShutdownMode
    {
        /// <summary>
        /// Wait until internal Async activities have completed
        /// </summary>
        WaitForCompletion = 1,
        /// <summary>
        /// Keep the tags and their last values, but take no more updates.
        /// </summary>
        Freeze = 2,
    }

    /// <summary>
    /// Shutdown mode for the Client RunLight method
    /// </summary>
    [Flags]
    public enum ClientShutdownMode
    {
        /// <summary>
        /// Wait until all internal callbakc methods have completed before shtting down.
        /// </summary>
        WaitForCompletion = 1,
        /// <summary>
        /// DiscardAllNotifications is its own bit, not the OR of the specific Discard bits that
        /// follow.
        /// </summary>
        DiscardAllNotifications = 2,
		DiscardDataNotifications = 4,
		DiscardPropertyNotifications = 8,
        DiscardReadAsyncNotifications = 16,
        DiscardWriteAsyncNotifications = 32,
        /// <summary>
        /// The bit layout matches ConnectorShutdownMode up to 32. Here, though, 64 is
        /// DiscardSubscriptionQualityNotifications, while in ConnectorShutdownMode it is
        /// CancelAllDatasourceOperations, so a numeric cast between the two changes meaning.
        /// </summary>
        DiscardSubscriptionQualityNotifications = 64,
    }

    /// <summary>
    /// The operational state of the peer-to-peer datasource
    /// </summary>
    public enum PeerDataSourceState : int
    {
        /// <summary>
        /// Not a usable state; it loses to every other state.
        /// </summary>
        Invalid = -2,

        /// <summary>
        /// The state is not known; it loses to every known state.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// The ITorlerenConnector.Start() method has not yet been called.
        /// Operations will return failed results.
        /// </summary>
        Uninitialized = 0,

        /// <summary>
        /// Initialized but the datasource is not syncronized with any peer server.
        /// Operations will return failed results.
        /// </summary>
        Disconnected = 1,

        /// <summary>
        /// No peer server is available: the same state as Disconnected.
        /// </summary>
        Unavailable = Disconnected,

        /// <summary>
        /// The datasource is synchronizing its cache with a peer server.
        /// </summary>
        Synchronising = 2,

        /// <summary>
        /// The peer datasource is synchronized with a peer server and it is providing data.
        /// </summary>
        Synchronized = 3,

        /// <summary>
        /// Shares 3 with Synchronized. The numbers rise with the states, from Invalid at -2 to
        /// PeerConnected at 4, as the notes on Invalid and Unknown require when states are
        /// compared. A new state needs a number that keeps that order.
        /// </summary>
        Synchronised = Synchronized,

        /// <summary>
        /// Synchronized, and a peer server is connected, so writes and values are replicated.
        /// </summary>
        PeerConnected = 4,
    };

    /// <summary>
    /// Defines the quality indicators.
    /// </summary>
    public enum QualityGeneral : ushort
    {
        /// <summary>
        /// Values fit in two bits, 0 to 3. Invalid is declared last but is 2, between Uncertain and
        /// Good.
        /// </summary>
        Bad = 0,
        Uncertain = 0x1,
        Good = 0x3,
        GoodNonSpecific = Good,
        Invalid = 0x2
    }

    /// <summary>
    /// Defines the quality substatus indicators for OPC bad quality.
    /// </summary>
    public enum QualitySubstatusBad : ushort
    {
        /// <summary>
        /// A substatus is read against its QualityGeneral, since the same number means different
        /// things in each table: 6 is CommFailure here and LocalOverride in QualitySubstatusGood.
        /// </summary>
        NonSpecific = 0,
        ConfigurationError = 0x1,
        NotConnected = 0x2,
        DeviceFailure = 0x3,
        SensorFailure = 0x4,
        LastKnownValue = 0x5,
        CommFailure = 0x6,
        OutOfService = 0x7,
        WaitingForInitialData = 0x8,
    }

    /// <summary>
    /// Defines the quality substatus indicators for OPC good quality.
    /// </summary>
    public enum QualitySubstatusGood : ushort
    {
        NonSpecific = 0,
        LocalOverride = 0x6,
    }

    /// <summary>
    /// Defines the quality limit indicators. 
    /// </summary>
    public enum QualityLimit : ushort
    {
        NotLimited = 0,
        None = NotLimited,
        OK = NotLimited,
        LimitOk = NotLimited,
        /// <summary>
        /// Implicit numbering continues from the member just above. After the three aliases of 0,
        /// BelowLow is therefore 1, AboveHigh 2 and Constant 3.
        /// </summary>
        BelowLow,
        AboveHigh,
        Constant,
        Low = BelowLow,
        LowerLimit = BelowLow,
        High = AboveHigh,
        /// <summary>
        /// An implicit member added after this alias would take 3 and collide with Constant, so new
        /// members need an explicit value.
        /// </summary>
        UpperLimit = AboveHigh,
    }

    /// <summary>
    /// Defines extended quality substatus indicators for items with bad quality.
    /// </summary>
    public enum QualityExtendedSubstatus : ushort
    {
        NonSpecific = 0,
        None = NonSpecific,
        /// <summary>
        /// Counting resumes after the None alias: ScheduledOffline is 1, and the list runs to
        /// OutOfService at 20. The numbers differ from OperationStatus for like names, CommBad
        /// being 7 here and FailedCommBad 12 there, so a numeric cast does not carry the meaning
        /// across.
        /// </summary>
        ScheduledOffline,
        InvalidTag,
        InvalidData,
        SoftwareError,
        TooManyDevices,
        CommNotInit,
        CommBad,
        TagOutOfRange,
        WriteOnly,
        WriteProtected,
        NoClusterSpecified,
        ClusterNotFound,
        ClusterDisabled,
        SessionNotConnected,
        TagResolveTimeout,
        NotReplicated,
        Stale,
        WaitingForInitialData,
        InvalidArgument,
        OutOfService,
        /// <summary>
        /// These aliases sit at the end. An implicit member added after them would count on from
        /// TagResolveTimeout (15) and take 16, which is already NotReplicated.
        /// </summary>
        CommunicationNotInitialised = CommNotInit,
        CommunicationBad = CommBad,
        ResolveTagTimeout = TagResolveTimeout,
    }
}
