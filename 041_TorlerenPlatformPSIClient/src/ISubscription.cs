using System.Collections.Generic;

using Torleren.Platform.PSI.Interfaces;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// <para>Represents a subscription to a value.</para>
    /// <para>A subscription will fire events when it receives value updates
    /// from its <see cref="Tag"/>.</para>
    /// <para>A subscription can optionally represent an element of a tag's
    /// value, rather than the entire value.</para>
    /// </summary>
    public interface ISubscription
    {
        /// <summary>
        /// Holds the whole tag value or, when TagElemRef is set, only the referenced element.
        /// </summary>
        TagValue Value { get; }
        IList<PSIAttribute> Attributes { get; }
        TagElementReference TagElemRef { get; }
        ITag Tag { get; }
        /// <summary>
        /// Handlers receive the subscription itself and should read Value from it.
        /// </summary>
        event ValueChangedEventHandler ValueChanged;

    }
}
