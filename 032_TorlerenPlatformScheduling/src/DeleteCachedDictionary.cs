/*
 * Stores values under keys that subclasses derive from each value, and marks deletions with a flag
 * on the value instead of dropping the entry. Add and Delete by value first resolve the key
 * through GetKey, then run the keyed versions, which call the OnValueAdded or OnValueDeleted hook
 * on success. Flagged entries still count in Count, the indexer and enumeration until Remove or
 * PurgeDeleted takes them out. GetDeletedValues and GetNonDeletedValues split the stored values by
 * flag.
 */
using Torleren.Platform.Scheduling.Definitions;
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// A dictionary class which stores a delete flag against each of its values.
    /// Values which are added to the dictionary will always replace existing items
    /// regardless of whether the existing items have been flagged as deleted.
    /// </summary>
    public abstract class DeleteCachedDictionary<TKey, TValue> : IEnumerable<TValue> where TValue : class
    {
        #region Constructor
        public DeleteCachedDictionary(UniqueSequenceNumberGenerator idGenerator)
        {
            IdGenerator = idGenerator;
        }
        #endregion


        #region Properties
        public UniqueSequenceNumberGenerator IdGenerator { get; private set; }

        /// <summary>
        /// Counts every stored entry, including those flagged as deleted.
        /// </summary>
        public virtual int Count
        {
            get
            {
                return (_coreDictionary.Count);
            }
        }
        #endregion


        #region Methods
        public Error Add(TValue value)
        {
            TKey key = default(TKey);
            Error err = GetKey(value, ref key);
            if (err == Error.NoError)
            {
                err = Add(key, value);
            }
            return (err);
        }

        /// <summary>
        /// An entry is written only when the key is absent or its current value is flagged deleted.
        /// A live value under the same key is left in place, and ValueAlreadyExistsInCollection is
        /// returned.
        /// </summary>
        public virtual Error Add(TKey key, TValue value)
        {
            Error err = Error.ValueAlreadyExistsInCollection;
            TValue existingValue = null;
            if (!_coreDictionary.TryGetValue(key, out existingValue)
                || GetDeleted(existingValue))
            {
                _coreDictionary[key] = value;
                OnValueAdded(key, value);
                err = Error.NoError;
            }
            return (err);
        }

        public Error Delete(TValue value)
        {
            TKey key = default(TKey);
            Error err = GetKey(value, ref key);
            if (err == Error.NoError)
            {
                err = Delete(key);
            }
            return (err);
        }

        /// <summary>
        /// Flags the value instead of removing it, so a later Add under the same key succeeds.
        /// Deleting an entry that is already flagged still returns NoError and fires OnValueDeleted
        /// again; an absent key returns UnknownKey.
        /// </summary>
        internal virtual Error Delete(TKey key)
        {
            Error err = Error.UnknownKey;
            TValue value = null;
            if (_coreDictionary.TryGetValue(key, out value))
            {
                SetDeleted(value, true);
                OnValueDeleted(key, value);
                err = Error.NoError;
            }
            return (err);
        }

        /// <summary>
        /// Drops the entry outright, with no flag change and no hook call.
        /// </summary>
        public bool Remove(TKey key)
        {
            return (_coreDictionary.Remove(key));
        }

        public void PurgeDeleted()
        {
            // The deleted values are copied into a list first because GetDeletedValues walks the
            // dictionary lazily, and removing entries during that walk would make the enumerator
            // throw. Each key is derived again from its value, so a value whose key cannot be
            // derived stays in the dictionary.
            foreach (TValue deletedValue in new List<TValue>(GetDeletedValues()))
            {
                TKey key = default(TKey);
                if (GetKey(deletedValue, ref key) == Error.NoError)
                {
                    _coreDictionary.Remove(key);
                }
            }
        }

        public IEnumerable<TValue> GetDeletedValues()
        {
            foreach (TValue value in _coreDictionary.Values)
            {
                if (GetDeleted(value))
                {
                    yield return value;
                }
            }
        }

        public IEnumerable<TValue> GetNonDeletedValues()
        {
            foreach (TValue value in _coreDictionary.Values)
            {
                if (!GetDeleted(value))
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// The setter writes directly, without the duplicate check and without OnValueAdded.
        /// </summary>
        public TValue this[TKey key] { get { return _coreDictionary[key]; } set { _coreDictionary[key] = value; } }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return (_coreDictionary.TryGetValue(key, out value));
        }

        /// <summary>
        /// Turns the subclass's true/false lookup into NoError or UnknownValue.
        /// </summary>
        public Error GetKey(TValue findValue, ref TKey resultKey)
        {
            Error error = Error.NoError;
            if (!GetKeyFromValue(findValue, ref resultKey))
            {
                error = Error.UnknownValue;
            }
            return (error);
        }
        #endregion


        #region Virtual Methods
        /// <summary>
        /// Indicates that an item has been added to the collection.
        /// </summary>
        /// <param name="key">The item's key.</param>
        /// <param name="value">The item that has been added.</param>
        protected virtual void OnValueAdded(TKey key, TValue value)
        {
        }

        /// <summary>
        /// Indicates that an item has been deleted from the collection.
        /// </summary>
        /// <param name="key">The item's key.</param>
        /// <param name="value">The item that has been deleted.</param>
        protected virtual void OnValueDeleted(TKey key, TValue value)
        {
        }

        #endregion


        #region Abstract Methods
        protected abstract bool GetKeyFromValue(TValue value, ref TKey resultKey);

        protected abstract void SetDeleted(TValue value, bool deleted);

        protected abstract bool GetDeleted(TValue value);
        #endregion


        #region IEnumerable<TValue> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }

        /// <summary>
        /// Yields every stored value, flagged or not; GetNonDeletedValues skips the flagged ones.
        /// </summary>
        public IEnumerator<TValue> GetEnumerator()
        {
            return (_coreDictionary.Values.GetEnumerator());
        }

        #endregion


        #region Member Variables
        /// <summary>
        /// Protected, so subclasses can reach the store directly, around the flag logic above.
        /// </summary>
        protected Dictionary<TKey, TValue> _coreDictionary = new Dictionary<TKey, TValue>();
        #endregion
    }
}
