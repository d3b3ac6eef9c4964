/*
 * Holds data addressed by integer handles: TableInt keeps an entry list and a parallel list of
 * in-use flags, and every method locks the entry list so allocating, looking up and freeing can
 * run from several threads. DictionaryOneToOne keeps a forward and a reverse dictionary so a
 * lookup works in either direction.
 */
using System.Collections.Generic;

namespace Torleren.Platform.Collections.Generic
{
    /// <summary>
    /// A table of entries addressed by integer handles, as the native kernel holds them. Allocate
    /// hands out the lowest free handle with an empty (default) entry; Free gives the handle back
    /// for reuse.
    /// </summary>
    public class TableInt<T>
    {
        private readonly List<T> _entries = new List<T>();
        private readonly List<bool> _used = new List<bool>();

        public int Allocate()
        {
            lock (_entries)
            {
                // Reuses the lowest freed slot first; for example with flags [true, false, true]
                // Allocate returns 1, and with none free it appends and returns the old count.
                int handle = _used.IndexOf(false);
                if (handle < 0)
                {
                    handle = _used.Count;
                    _used.Add(true);
                    _entries.Add(default(T));
                }
                else
                {
                    _used[handle] = true;
                    _entries[handle] = default(T);
                }
                return handle;
            }
        }

        public bool ContainsHandle(int handle)
        {
            lock (_entries)
            {
                // Negative or out-of-range handles and freed slots all count as absent.
                return handle >= 0 && handle < _used.Count && _used[handle];
            }
        }

        public void Free(int handle)
        {
            lock (_entries)
            {
                if (ContainsHandle(handle))
                {
                    _used[handle] = false;
                    // Clearing the entry drops the reference to what was stored; freeing a handle
                    // that is absent or already freed does nothing.
                    _entries[handle] = default(T);
                }
            }
        }

        public bool TryGetValue(int handle, out T value)
        {
            lock (_entries)
            {
                value = ContainsHandle(handle) ? _entries[handle] : default(T);
                // The monitor is reentrant, so calling ContainsHandle while already holding the
                // lock does not block, and both checks see the same state.
                return ContainsHandle(handle);
            }
        }

        public T this[int handle]
        {
            get
            {
                lock (_entries)
                {
                    if (!ContainsHandle(handle))
                    {
                        throw new KeyNotFoundException();
                    }
                    return _entries[handle];
                }
            }
            set
            {
                lock (_entries)
                {
                    if (!ContainsHandle(handle))
                    {
                        throw new KeyNotFoundException();
                    }
                    _entries[handle] = value;
                }
            }
        }
    }

    /// <summary>
    /// Two dictionaries kept in step, so that each key finds its value and each value its key.
    /// </summary>
    public class DictionaryOneToOne<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _forward = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> _reverse = new Dictionary<TValue, TKey>();

        public void Add(TKey key, TValue value)
        {
            // Keys and values must each be unique: Dictionary.Add throws on a duplicate in either
            // direction.
            _forward.Add(key, value);
            _reverse.Add(value, key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _forward.TryGetValue(key, out value);
        }

        public bool TryGetKey(TValue value, out TKey key)
        {
            return _reverse.TryGetValue(value, out key);
        }

        public bool RemoveKey(TKey key)
        {
            TValue value;
            if (!_forward.TryGetValue(key, out value))
            {
                return false;
            }
            _forward.Remove(key);
            _reverse.Remove(value);
            return true;
        }
    }
}
