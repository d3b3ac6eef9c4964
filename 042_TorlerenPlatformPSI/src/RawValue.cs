namespace Torleren.Platform.PSI
{
    using Torleren.Platform.Logging;
    using System;


    /// <summary>
    /// Scaling mode to convert raw values to scaled values.
    /// </summary>
    [Serializable]
    public enum ScalingMode : byte
    {
        /// <summary>
        /// Scale the raw value from RawZero to RawFull to the range EuMin to EuMax.
        /// </summary>
        Scaled = 0,
        /// <summary>
        /// Use the raw value directly with no scaling.
        /// </summary>
        Raw,
        /// <summary>
        /// Scale the raw value from RawZero to RawFull to the range 0 to 100 (percent).
        /// </summary>
        Percent,  // leave last

        // Other callers' names: engineering units scaling, and the raw value.
        Engineering = Scaled,
        PSI_SCALING_USE_ENG_UNITS = Scaled,
        None = Scaled,
        PSI_SCALING_USE_RAW = Raw,
        PSIValue = Raw,
        PSI_SCALING_USE_PERCENTAGE = Percent,
    }

    #region Sub-Status Definitions

    /// <summary>
    /// Quality uncertain substatus definitions.
    /// </summary>
    public enum QualitySubstatusUncertain : ushort
    {
        /// <summary>
        /// Members take implicit values from 0 upwards, so inserting or reordering entries shifts
        /// every later numeric value.
        /// </summary>
        NonSpecific,
        LastUsableValue,
        /// <summary>
        /// NotUsed1 and NotUsed2 keep the positions of the following substatus values fixed.
        /// </summary>
        NotUsed1,
        NotUsed2,
        SensorNotAccurate,
        EngUnitsExceeded,
        /// <summary>
        /// SubNormal is kept last; adding members after it changes what is last.
        /// </summary>
        SubNormal  // leave last
    }

    /// <summary>
    /// The general state of local subscription.
    /// </summary>
    public enum SubscriptionQualityGeneral : byte
    {
        Subscribing,
        Subscribed,
        Error, // Error means Bad Quality.
        Bad = Error,
        /// <summary>
        /// Invalid is pinned at 128, apart from the implicit 0 to 2 of the other states.
        /// </summary>
        Invalid = 128
    }

    /// <summary>
    /// The substatus when generally in the Subscribing state.
    /// </summary>
    public enum SubscriptionQualitySubstatusSubscribing : byte
    {
        NonSpecific,
        /// <summary>
        /// Values 0 to 2 are implicit, so order matters if stored or sent.
        /// </summary>
        InitialisingTag,
        WaitingForNotify
    }

    /// <summary>
    /// The substatus when generally in the Error state.
    /// </summary>
    public enum SubscriptionQualitySubstatusError : byte
    {
        NonSpecific,
        TagNotResolved,
        SubscribeSendFailed,
        UnknownAttribute
    }
    #endregion

}
