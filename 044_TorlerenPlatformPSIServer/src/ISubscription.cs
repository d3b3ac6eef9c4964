/*
 * Contract for one subscription on a tag element: its tag and element, state, current value,
 * lightweight flag, activation control and value change event.
 */
namespace Torleren.Platform.PSI.Server
{
    public interface ISubscription
    {
        ITag Tag { get; }
        ITagElement TagElement { get; }
        SubscriptionState State { get; }
        TagValue Value { get; }
        bool IsLightweight { get; }
        void Activate();
        void Deactivate();
        event SubValueChangedEventHandler ValueChanged;
    }
}
