/*
 * A read-only, enumerable collection with lookup by position or by item id, used for the children
 * of a cache item.
 */
using System.Collections.Generic;
using System;

namespace Torleren.Platform.Net
{
    public interface IReadOnlyCollection<T> : IEnumerable<T>
    {
        int Count { get; }

        T TryGetValue(int itemId);
        
        T this[int index] { get; }

        bool Contains(T item);

        void ForEach(Action<T> action);
    }
}
