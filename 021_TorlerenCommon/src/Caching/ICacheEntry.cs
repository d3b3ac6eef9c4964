using System;

namespace Torleren.Common.Caching
{
    /// <summary>
    /// Describes an ICacheEntry.
    /// </summary>
    public interface ICacheEntry
    {
        /// <summary>
        /// Gets the key of the cached data.
        /// </summary>
        object Key
        {
            get;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        object Value
        {
            get;
        }

        /// <summary>
        /// Gets the cached at.
        /// </summary>
        DateTime CachedAt
        {
            // The interface does not fix the DateTimeKind. Compare CachedAt only with values taken
            // from the same implementation.
            get;
        }
    }
}
