/*
 * Converts values between raw and scaled form and exposes range, deadband and default value
 * settings; Subscription.UpdateValue uses the raw-to-scaled conversion for each non-null value it
 * stores.
 */
namespace Torleren.Platform.PSI.Server
{
    public interface IValueScaler
    {
        double RangeDeadband { get; }
        double RangeLow { get; }
        double RangeHigh { get; }
        IPSIValue DefaultValue { get; }

        void ConvertValueFromRawToScaled(IPSIValue rawValue, out IPSIValue scaledValue, ScalingMode scaleMode, bool roundToFormat);
        void ConvertValueFromScaledToRaw(IPSIValue scaledValue, out IPSIValue rawValue, ScalingMode scaleMode);
        bool IsScaled();
    }
}
