using System;

namespace Torleren.Common.EventBrokering
{
    /// <summary>
    /// An EventBroker.
    /// <example>
    /// How to publish from a class:
    /// <code>
    /// window.Invoke(this.BrokerDispatcher.DynamicInvoker(this, "ObjectUpdated", updateObject));
    /// </code>
    /// </example>
    /// </summary>
    public interface IEventBroker : IDisposable
    {
        /// <summary>
        /// Updates the subscriptions according the methods referenced in the instance
        /// that are tagged with <see cref="SubscribeAttribute"/>.
        /// </summary>
        /// <param name="instance">The instance of the object to register.</param>
        void Register(object instance);

        /// <summary>
        /// Removes the event subscriptions for the specified <paramref name="instance"/>.
        /// </summary>
        /// <param name="instance">The instance to unregister.</param>
        void Unregister(object instance);
    }
}
