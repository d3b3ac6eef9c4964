/*
 * Bit flags marking a tag as overridden, control-inhibited or both (value 3); later names alias
 * these bits.
 */
namespace Torleren.Platform.PSI
{
    using System;

    [Serializable]
    [Flags]
    public enum TagStatus : byte
    {
        None = 0,
        Override = 1,
        ControlInhibit = 2,
        OverrideActive = Override,
        ControlInhibited = ControlInhibit,
        /// <summary>
        /// Equals zero, so HasFlag with this name is true for every value.
        /// </summary>
        ReadingOrReady = None,
        TagUnderOverride = Override,
        TagUnderControl = ControlInhibit
    }
}
