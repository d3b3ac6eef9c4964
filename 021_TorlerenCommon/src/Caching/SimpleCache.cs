namespace Torleren.Common.Caching
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// A fairly simple cache which allows for synchronization and enable/disable state which is
    /// configurable though has no associated caching policies
    /// </summary>
    /// <typeparam name="TKey">key type for the cache</typeparam>
    /// <typeparam name="TValue">element type stored in the cache</typeparam>
    public class SimpleCache<TKey, TValue> : ICache, IDictionary<TKey, TValue>
    {
        /// <summary>
        /// The name of the cache
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Used to track enumerators
        /// </summary>
        private long enumeratorId;

        /// <summary>
        /// The enabled state of the cache
        /// </summary>
        private bool enabled = true;
        
        /// <summary>
        /// The cleared state of the cache
        /// </summary>
        private bool cleared = true;

        /// <summary>
        /// The actual cache object
        /// </summary>
        private readonly Dictionary<TKey, SimpleCacheEntry<TKey, TValue>> cache =
            new Dictionary<TKey, SimpleCacheEntry<TKey, TValue>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleCache&lt;TKey, TValue&gt;"/> class. 
        /// Keeping it protected here so people have to cache by impl of iface
        /// </summary>
        /// <param name="name">The cache name</param>
        protected SimpleCache(string name)
        {
            // Everything below shares one lock, the SyncRoot of the inner dictionary, so callers
            // can lock SyncRoot to group several operations.
            this.name = name;
        }

        /// <summary>
        /// Gets the name of the cache
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SimpleCache&lt;TKey, TValue&gt;"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get
            {
                // Monitor.Enter with the lockTaken flag releases the lock in finally only if it
                // was really acquired, even if an asynchronous exception interrupts the entry.
                bool lockTaken = false;
                bool result;

                try
                {
                    Monitor.Enter(SyncRoot, ref lockTaken);
                    result = this.enabled;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }

                return result;
            }

            set
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(SyncRoot, ref lockTaken);

                    this.enabled = value;

                    // Disabling empties the cache, and Add and the indexer setter ignore writes
                    // while disabled, so a disabled cache stays empty.
                    if (!this.enabled)
                    {
                        // Clear takes the same lock again; Monitor locks are re-entrant on one
                        // thread, so this does not deadlock.
                        this.Clear();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of elements in the cache
        /// </summary>
        public int Count
        {
            get
            {
                bool lockTaken = false;
                int result;

                try
                {
                    Monitor.Enter(SyncRoot, ref lockTaken);
                    result = this.cache.Count;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cleared.
        /// </summary>
        /// <value><c>true</c> if cleared; otherwise, <c>false</c>.</value>
        public bool Cleared
        {
            get
            {
                bool lockTaken = false;
                bool result;

                try
                {
                    Monitor.Enter(SyncRoot, ref lockTaken);
                    result = this.cleared;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Adds an entry to the cache
        /// </summary>
        /// <param name="key">key of the object to add</param>
        /// <param name="value">value object to add to the store</param>
        public void Add(TKey key, TValue value)
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                if (this.enabled)
                {
                    // Any change bumps enumeratorId, so a non-generic Enumerator created earlier
                    // throws on its next MoveNext.
                    this.enumeratorId++;

                    SimpleCacheEntry<TKey, TValue> newCacheEntry = new SimpleCacheEntry<TKey, TValue>(key, value);
                    // Dictionary.Add throws ArgumentException on a duplicate key. The lock is
                    // still released, and cleared and the notification are skipped.
                    this.cache.Add(key, newCacheEntry);
                    // The notification is raised while the lock is held, so an override must not
                    // block on other threads that need this cache.
                    this.OnCacheEntryChanged(key);
                    this.cleared = false;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(SyncRoot);
                }
            }
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        public void Clear()
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                // The version is bumped even when the cache is already empty, which still
                // invalidates open non-generic enumerators.
                this.enumeratorId++;
                this.cache.Clear();
                this.cleared = true;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(SyncRoot);
                }
            }
        }

        /// <summary>
        /// Determines whether the cache contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the cache.</param>
        /// <returns>
        /// <c>true</c> if the cache contains an element with the key; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsKey(TKey key)
        {
            bool lockTaken = false;
            bool containsKey;

            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                containsKey = this.cache.ContainsKey(key);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(SyncRoot);
                }
            }

            return containsKey;
        }

        /// <summary>
        /// Removes the item from the cache
        /// </summary>
        /// <param name="key">key to remove</param>
        /// <returns>true iff the cache contained a
        /// mapping for the specified key</returns>
        public bool Remove(TKey key)
        {
            bool lockTaken = false;
            bool removed;

            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                // The version is bumped even if the key was not there, so a no-op Remove still
                // invalidates open enumerators.
                this.enumeratorId++;
                removed = this.cache.Remove(key);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(SyncRoot);
                }
            }

            return removed;
        }

        /// <summary>
        /// Tries to get the specified value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the cache contains the value; otherwise, <c>false</c>.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            SimpleCacheEntry<TKey, TValue> valueHolder;
            bool lockTaken = false;
            bool result;
            try
            { 
                Monitor.Enter(SyncRoot, ref lockTaken);
                
                // A miss returns default(TValue). A hit returns the stored value, which may itself
                // be default, so check the return value, not value.
                result = cache.TryGetValue(key, out valueHolder);
                
                if (!result)
                {
                    value = default(TValue);
                }
                else
                {
                    value = valueHolder.ValueStrong;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(SyncRoot);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets or sets the item with the specified key.
        /// </summary>
        public TValue this[TKey key]
        {
            get 
            {            
                bool lockTaken = false;
                TValue result;

                try
                {
                    Monitor.Enter(SyncRoot, ref lockTaken);
                    // A missing key throws KeyNotFoundException from the inner dictionary; use
                    // TryGetValue to probe.
                    result = this.cache[key].ValueStrong;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }

                return result;
            }

            set
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(SyncRoot, ref lockTaken);

                    if (this.enabled)
                    {
                        this.enumeratorId++;

                        // Unlike Add, the setter replaces an existing entry without throwing. It
                        // is silently ignored while disabled.
                        this.cache[key] = new SimpleCacheEntry<TKey, TValue>(key, value);
                        this.cleared = false;

                        this.OnCacheEntryChanged(key);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }
            }
        }

        /// <summary>
        /// Called when cache entry changed.
        /// </summary>
        /// <param name="key">The key.</param>
        protected virtual void OnCacheEntryChanged(object key)
        {
        }

        #region Interface members

        /// <summary>
        /// Gets the synchronization object for this cache.
        /// </summary>
        /// <value><c>System.Collections.ICollection.SyncRoot</c>.</value>       
        public object SyncRoot
        {
            get
            {
                // The lock object is the inner dictionary's own SyncRoot, so external code locking
                // it takes the same lock as every member here.
                return ((ICollection)this.cache).SyncRoot;
            }
        }

        /// <summary>
        /// Is the cache read only
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get 
            {
                bool lockTaken = false;
                bool isReadOnly;

                try
                {
                    Monitor.Enter(this.SyncRoot, ref lockTaken);
                    isReadOnly = ((ICollection<KeyValuePair<TKey, TValue>>)this.cache).IsReadOnly;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.SyncRoot);
                    }
                }

                return isReadOnly;
            }
        }

        /// <summary>
        /// Adds a key value pair to the dictionary
        /// </summary>
        /// <param name="item">item to add</param>
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes an item from the dictionary
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <returns>true if removed else false</returns>
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removal matches on the key only; the pair's value is ignored.
            return this.Remove(item.Key);
        }

        /// <summary>
        /// Determines whether the dictionary contains a specific value.
        /// </summary>
        /// <param name="item">The item to be located.</param>
        /// <returns>true if the item is found else false</returns>
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches on the key only, so a pair with a different value still counts as contained.
            return this.ContainsKey(item.Key);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);
                ((ICollection<KeyValuePair<TKey, TValue>>)this.cache).CopyTo(array, arrayIndex);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(SyncRoot);
                }
            }
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <returns>list of keys</returns>
        ICollection<TKey> IDictionary<TKey, TValue>.Keys
        {
            get
            {
                bool lockTaken = false;
                ICollection<TKey> results;

                try
                {
                    Monitor.Enter(SyncRoot, ref lockTaken);
                    // This returns the live key view, not a copy; enumerating it later runs
                    // outside the lock.
                    results = this.cache.Keys;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Gets the values for this instance.
        /// </summary>
        /// <returns>list of values</returns>
        ICollection<TValue> IDictionary<TKey, TValue>.Values
        {
            get
            {
                bool lockTaken = false;
                ICollection<TValue> valueCollection;

                try
                {
                    Monitor.Enter(SyncRoot, ref lockTaken);

                    // Values and the generic enumerator take a snapshot under the lock, so later
                    // cache changes do not affect or invalidate them.
                    List<TValue> values = new List<TValue>();

                    foreach (KeyValuePair<TKey, SimpleCacheEntry<TKey, TValue>> item in this.cache)
                    {
                        values.Add(item.Value.ValueStrong);
                    }

                    valueCollection = values;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(SyncRoot);
                    }
                }

                return valueCollection;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            bool lockTaken = false;
            IEnumerator<KeyValuePair<TKey, TValue>> result;
            
            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();

                foreach (KeyValuePair<TKey, SimpleCacheEntry<TKey, TValue>> item in this.cache)
                {
                    items.Add(new KeyValuePair<TKey, TValue>(item.Key, item.Value.ValueStrong));
                }

                result = items.GetEnumerator();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(SyncRoot);
                }
            }

            return result;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.</returns>
        public IEnumerator GetEnumerator()
        {
            bool lockTaken = false;
            IEnumerator result;

            try
            {
                Monitor.Enter(this.SyncRoot, ref lockTaken);
                // The version is captured under the lock; every later MoveNext compares it to
                // detect changes.
                result = new Enumerator(this);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.SyncRoot);
                }
            }

            return result;
        }

        #endregion
   
        #region Nested type: Enumerator

        /// <summary>
        /// Enumerator for the cache items
        /// </summary>
        private class Enumerator : IEnumerator
        {
            /// <summary>
            /// Enumerator id on construction of the enumerator
            /// </summary>
            private readonly long enumeratorId;

            /// <summary>
            /// Cache being enumerated
            /// </summary>
            private readonly SimpleCache<TKey, TValue> cache;

            /// <summary>
            /// Holds the value of the current item
            /// </summary>
            private object current;

            /// <summary>
            /// The current enumerator index
            /// </summary>
            private int index = -1;

            /// <summary>
            /// Initializes a new instance of the <see cref="Enumerator"/> class.
            /// </summary>
            /// <param name="cache">The cache.</param>
            public Enumerator(SimpleCache<TKey, TValue> cache)
            {
                this.cache = cache;
                this.enumeratorId = cache.enumeratorId;
            }

            /// <summary>
            /// Gets the element in the collection at the current position of the enumerator.
            /// </summary>
            /// <returns>The element in the collection at the current position of the enumerator.</returns>
            public object Current
            {
                get
                {
                    // A null current is also read as "not positioned", including before the first
                    // MoveNext and after MoveNext returns false.
                    if (this.current == null)
                    {
                        throw new InvalidOperationException("The enumerator is positioned before the "
                            + "first element of the collection or after the last element.");
                    }

                    return this.current;
                }
            }

            /// <summary>
            /// Moves to next.
            /// </summary>
            /// <returns>true iff we moved to next else false</returns>
            public bool MoveNext()
            {
                // The version check runs before the lock is taken, so a change made during this
                // call may be noticed only on the next call.
                if (this.enumeratorId != this.cache.enumeratorId)
                {
                    throw new InvalidOperationException("The collection was modified after the enumerator was created.");
                }

                int position;
                bool lockTaken = false;
                bool result = false;

                try
                {
                    Monitor.Enter(this.cache.SyncRoot, ref lockTaken);
                    
                    this.index++;
                    position = 0;

                    // Each step rescans from the start to reach the index, so a full enumeration
                    // costs O(n²).
                    foreach (KeyValuePair<TKey, SimpleCacheEntry<TKey, TValue>> item in this.cache.cache)
                    {
                        if (position == this.index)
                        {
                            // The non-generic enumerator yields the internal SimpleCacheEntry
                            // objects, not the values or KeyValuePairs the generic enumerator
                            // yields.
                            this.current = item.Value;
                            result = true;
                            break;
                        }

                        position++;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(cache.SyncRoot);
                    }
                }

                return result;
            }

            /// <summary>
            /// Resets this instance.
            /// </summary>
            public void Reset()
            {
                if (this.enumeratorId != this.cache.enumeratorId)
                {
                     throw new InvalidOperationException("The collection was modified after the enumerator was created.");
                }

                this.current = null;
                this.index = -1;
            }
        }

        #endregion

        #region Nested type: SimpleCacheEntry

        /// <summary>
        /// Simple cache entry 
        /// </summary>
        /// <typeparam name="TK">key type</typeparam>
        /// <typeparam name="TVal">element type</typeparam>
        private class SimpleCacheEntry<TK, TVal> : ICacheEntry
        {
            /// <summary>
            /// The value in the cache
            /// </summary>
            private readonly TVal value;

            /// <summary>
            /// The value/object key
            /// </summary>
            private readonly TK key;

            /// <summary>
            /// Date time when the cache entry was added
            /// </summary>
            private readonly DateTime cachedAt;

            /// <summary>
            /// Initializes a new instance of the <see cref="SimpleCacheEntry&lt;TK, TVal&gt;"/> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="value">The value.</param>
            public SimpleCacheEntry(TK key, TVal value)
            {
                this.key = key;
                this.value = value;

                // The timestamp is in UTC, so it is not shifted by local clock or daylight-saving
                // changes.
                this.cachedAt = DateTime.UtcNow;
            }

            /// <summary>
            /// Gets the key.
            /// </summary>
            public object Key
            {
                get
                {
                    return this.key;
                    }
            }

            /// <summary>
            /// Gets the value.
            /// </summary>
            public object Value
            {
                get
                {
                    return this.value;
                }
            }

            /// <summary>
            /// Gets the value strong.
            /// </summary>
            public TVal ValueStrong
            {
                get
                {
                    return this.value;
                }
            }

            /// <summary>
            /// Gets the cached at date.
            /// </summary>
            public DateTime CachedAt
            {
                get
                {
                    return this.cachedAt;
                }
            }
        }

        #endregion
    }
}
