using System.Collections.Generic;

namespace Torleren.Platform.Collections
{
    /// <summary>
    /// A dictionary whose indexer gives the default value (null for classes) for a missing key
    /// instead of throwing.
    /// </summary>
    public class KeyNotFoundNullReturnDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }
}
