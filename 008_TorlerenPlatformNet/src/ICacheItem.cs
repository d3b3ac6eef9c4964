/*
 * One node of a cache tree held by an ICacheStore: it links to its parent and children, carries a
 * tag, a name and string properties, and compares against other items.
 */
using System.Collections.Generic;
using System;

namespace Torleren.Platform.Net
{
    public interface ICacheItem : IComparer<ICacheItem>, IComparable<ICacheItem>, IDisposable
    {
        ICacheStore Store { get; }

        ICacheItem Parent { get; set;  }

        void Add(ICacheItem item);
        void Remove(ICacheItem item);

        IReadOnlyCollection<ICacheItem> Children { get; }
        
        string Tag { get; }
        string Name { get; }

        Dictionary<string, string> Properties { get; }

        string FullName { get; }

        int ItemId { get; }

        int Position { get; }
    }
}
