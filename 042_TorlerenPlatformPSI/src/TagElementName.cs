namespace Torleren.Platform.PSI
{
    using Torleren.Platform.Logging;

    /// <summary>
    /// Predefined VQT (Value Quality Timestamp) field suffixes for <see cref="ITag"/> status elements.
    /// </summary>
    /// <remarks>
    /// Many of these apply only to specific <see cref="ITag"/> instances, identified by the map from which
    /// they are bound to the values.  For example runtime tags have additional values
    /// for <see cref="FIELD_VQT"/> <see cref="VALID_VQT"/> <see cref="OVERRIDE_VQT"/>
    /// <see cref="OVERRIDE_MODE_VQT"/> <see cref="CONTROL_INHIBIT_VQT"/> and <see cref="STATUS_VQT"/>.
    /// </remarks>
    public struct TagElementName
    {
        /// <summary>
        /// The empty suffix names the default element, with no suffix appended.
        /// </summary>
        public const string DEFAULT_VQT = "";
        public const string FIELD_VQT = "Field";
        public const string VALID_VQT = "Valid";
        public const string OVERRIDE_VQT = "Override";
        public const string OVERRIDE_MODE_VQT = "OverrideMode";
        /// <summary>
        /// The constant is named CONTROL_INHIBIT_VQT, but the element it names is "ControlMode".
        /// </summary>
        public const string CONTROL_INHIBIT_VQT = "ControlMode";
        public const string STATUS_VQT = "Status";
    }
}
