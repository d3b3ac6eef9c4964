/*
 * Delegate for ISubscription.ValueChanged, passing the updated subscription rather than the value.
 */
namespace Torleren.Platform.PSI.Client
{
    public delegate void ValueChangedEventHandler(ISubscription subscription);
}
