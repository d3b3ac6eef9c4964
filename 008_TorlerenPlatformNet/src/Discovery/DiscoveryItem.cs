/*
 * Builds a tree of cache items in which each node keeps its children in insertion order and points
 * back to its parent. Add and Remove change the child list under a lock on that list, then set or
 * clear the child's Parent link. FullName and Position are worked out from that link on each read,
 * so they follow any later move of the node. Ids come from one counter shared by all instances,
 * and Dispose calls Dispose on each direct child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Torleren.Platform.Net.Discovery
{
    /// <summary>
    /// A node of a discovery tree: a tag (the kind of node, such as "Cluster" or "Host"), a name,
    /// properties, and ordered children. FullName is the path of names from the root, joined by
    /// '/'; Position is the place among the parent's children.
    /// </summary>
    public class DiscoveryItem : ICacheItem
    {
        /// <summary>
        /// Shared by every DiscoveryItem; Interlocked.Increment gives each new node a distinct id,
        /// starting at 1, even when nodes are built on several threads.
        /// </summary>
        private static int _lastItemId;

        private readonly string _tag;
        private readonly string _name;
        private readonly ICacheStore _store;
        private readonly int _itemId;
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private readonly ItemCollection _children = new ItemCollection();
        private ICacheItem _parent;

        public DiscoveryItem(string tagName, string nodeName, ICacheStore store)
        {
            _tag = tagName;
            _name = nodeName;
            _store = store;
            _itemId = Interlocked.Increment(ref _lastItemId);
        }

        public ICacheStore Store
        {
            get { return _store; }
        }

        public ICacheItem Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public void Add(ICacheItem item)
        {
            lock (_children)
            {
                _children.Items.Add(item);
            }
            item.Parent = this;
        }

        public void Remove(ICacheItem item)
        {
            lock (_children)
            {
                _children.Items.Remove(item);
            }
            // Parent is cleared only while it still points here, so removing an item that has
            // since been added under another node leaves its new link in place.
            if (item.Parent == this)
            {
                item.Parent = null;
            }
        }

        public IReadOnlyCollection<ICacheItem> Children
        {
            get { return _children; }
        }

        public string Tag
        {
            get { return _tag; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Dictionary<string, string> Properties
        {
            get { return _properties; }
        }

        public string FullName
        {
            // Recurses up the parent links; for example a node named h1 under a root named c1
            // gives "c1/h1".
            get { return _parent == null ? _name : _parent.FullName + "/" + _name; }
        }

        public int ItemId
        {
            get { return _itemId; }
        }

        public int Position
        {
            get
            {
                // No parent, or a parent that is not a DiscoveryItem, gives 0; IndexOf gives -1
                // when this node is no longer among the parent's children.
                DiscoveryItem parent = _parent as DiscoveryItem;
                if (parent == null)
                {
                    return 0;
                }
                lock (parent._children)
                {
                    return parent._children.Items.IndexOf(this);
                }
            }
        }

        /// <summary>
        /// Orders items by Position, so they sort in the order they were added to their parents;
        /// which parent that is plays no part.
        /// </summary>
        public int Compare(ICacheItem x, ICacheItem y)
        {
            return x.Position.CompareTo(y.Position);
        }

        public int CompareTo(ICacheItem other)
        {
            return Compare(this, other);
        }

        public void Dispose()
        {
            foreach (ICacheItem child in _children)
            {
                child.Dispose();
            }
        }

        public override string ToString()
        {
            return _tag + ":" + FullName;
        }

        /// <summary>
        /// Callers see the children read-only, while the owning DiscoveryItem reaches the list
        /// through Items and locks on this collection.
        /// </summary>
        private sealed class ItemCollection : IReadOnlyCollection<ICacheItem>
        {
            internal readonly List<ICacheItem> Items = new List<ICacheItem>();

            public int Count
            {
                get { return Items.Count; }
            }

            public ICacheItem this[int index]
            {
                get { return Items[index]; }
            }

            public ICacheItem TryGetValue(int itemId)
            {
                return Items.Find(i => i.ItemId == itemId);
            }

            public bool Contains(ICacheItem item)
            {
                return Items.Contains(item);
            }

            public void ForEach(Action<ICacheItem> action)
            {
                Items.ForEach(action);
            }

            public IEnumerator<ICacheItem> GetEnumerator()
            {
                return Items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
