namespace Torleren.Common.Caching
{
    /// <summary>
    /// A <see cref="RegisterDelegate{T}"/> is the delegate called by an
    /// <see cref="ICacheService"/> when the specified data cannot be located in the
    /// cache.
    /// </summary>
    /// <typeparam name="T">The type of the registered item to be cached.</typeparam>
    /// <returns>The registered item.</returns>
    public delegate T RegisterDelegate<T>();

    /// <summary>
    /// An <see cref="ICacheService"/> is a simple caching layer to provide abstraction
    /// over the multi-level cache system.
    /// </summary>
    public interface ICacheService : System.IDisposable
    {
        /// <summary>
        /// Determines whether the specified <paramref name="key"/> is registered.
        /// </summary>
        /// <param name="key">The registered key.</param>
        /// <returns>
        /// 	<see langword="true"/> if the specified key is registered, otherwise returns <see langword="false"/>.
        /// </returns>
        bool IsRegistered(string key);

        /// <summary>
        /// Registers a delegate method to be invoked in order to populate the data required
        /// to satisfy a cache entry.
        /// </summary>
        /// <typeparam name="T">The type of the registered entry to be cached.</typeparam>
        /// <param name="key">A key which can be used to identify and retrieve the data in the cache.</param>
        /// <param name="registerDelegate">A method to be invoked when the data to satisfy the entry cannot be located in the cache.</param>
        void Register<T>(string key, RegisterDelegate<T> registerDelegate);
        
        /// <summary>
        /// Gets the value of data.
        /// </summary>
        /// <typeparam name="T">The desired type of the cached data.</typeparam>
        /// <param name="key">The key of the entry in the cache.</param>
        /// <returns>An instance of the data whose value is being retrieved.</returns>
        T GetValue<T>(string key);
    }
}
