/*
 * Contract for a remote resolved subobject: its reference, property ids and data type, resolve and
 * unresolve calls, and the subscriptions attached to it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Represents a remote resolved subobject.
    /// </summary>
    public interface ITag
    {
        TagReference Reference { get; }
        IList<PropertyId> PropertyIds { get; }
        TypeDescriptor DataType { get; }

        void Resolve();
        void Unresolve();

        /// <summary>
        /// Each subscription also exposes its owning tag through ISubscription.Tag.
        /// </summary>
        void AddSubscription(ISubscription subscription);
        void RemoveSubscription(ISubscription subscription);
    }
}
