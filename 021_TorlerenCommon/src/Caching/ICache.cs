using System.Collections.Generic;

namespace Torleren.Common.Caching
{
    /// <summary>
    /// Describes the ICache.
    /// </summary>
    /// <remarks>
    /// <para>
    ///     ICache provides an abstraction layer for how the data is stored<br/>
    ///     
    ///     Details of the cached data including its key 
    /// (single or composite key) is hidden from the client. 
    /// In this example, the cache could be replaced with a 
    /// Dictionary<object key, object value> and the code would work the same.bool 
    /// </para>
	/// <para>
	/// 	<b>Caveats:</b> Key is used to identify the cached entry. This means
	///		when the cache is reset, and there are two cached entries for the 
	///		same item (one would never happen), that Key equality would return
	///		the first cache entry only.
	/// </para>
    /// </remarks>
    public interface ICache : System.Collections.IEnumerable
    {
        /// <summary>
        /// Gets the name of the cache.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the number of cached entries.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this cache is enabled.
        /// </summary>
        /// <remarks>
        /// <para>
        ///		If disabled, the cache will not return data, but will subscribe to
        ///		referential messaging and continue reset data accordingly. Likewise
        ///		a cache that is enabled will continue to cache and service request on
        ///		its already loaded data. This allows for some decoupling between other
        ///		multiple messages that may require a cache to be reset.
        ///		
        ///		Generally this property does not need to be exposed to an external 
        ///		client, however it is useful in the unit testing environment.
        ///	</para>
        /// </remarks>
        bool Enabled
        {
            // The enumeration inherited from IEnumerable must yield ICacheEntry objects.
            // ICacheXPathProxy casts each element to ICacheEntry in a foreach, so any other
            // element type throws InvalidCastException there.
            get;
            set;
        }

        /// <summary>
        /// Clears the cached data.
        /// </summary>
        void Clear();
    }
}
