using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torleren.Common.Caching
{
    /// <summary>
    /// Creates a new <see cref="ICache"/> object so that each type of cache can only have one instance per application.
    /// </summary>
    public static class CacheFactory
    {
        /// <summary>
        /// The collection of caches that we manage
        /// </summary>
        private static List<ICache> caches = new List<ICache>();

        /// <summary>
        /// The sync object to use to prevent concurrency issues
        /// </summary>
        private static object syncLock = new Object();

        /// <summary>
        /// Gets the caches under the management of this factory.
        /// </summary>
        public static ICache[] Caches
        {
            get
            {
                lock (syncLock)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock while
                    // other threads add caches.
                    return caches.ToArray();
                }
            }
        }

        /// <summary>
        /// This will clear the internal list of caches.
        /// </summary>
        public static void Clear()
        {
            lock (syncLock)
            {
                // Only the factory's list is emptied. The cache objects stay usable by anyone who
                // still holds them, and FindCache no longer returns them.
                caches.Clear();
            }
        }

        /// <summary>
        /// Create a cache and add it to the list of controlled caches
        /// </summary>
        /// <param name="name">The name of the cache</param>
        /// <typeparam name="T">The type of cache to create</typeparam>
        /// <returns>The default value if the type has no non-public constructor taking a name, otherwise the new cache</returns>
        public static T Create<T>(string name)
            where T : ICache
        {
            ArgumentCheck.IsNotNullOrEmpty(name, "name");

            Type type = typeof(T);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // Only a non-public instance constructor taking exactly one string is used; public
            // constructors are ignored.
            ConstructorInfo constructor = type.GetConstructor(flags, null, new Type[] { typeof(string) }, null);

            // When no such constructor exists, nothing is registered and default(T) is returned,
            // which is null for class types.
            T obj = default(T);

            if (constructor != null)
            {
                // Construction runs outside the lock, so a slow constructor does not block other
                // callers. Names are not checked for duplicates, so two caches may share a name.
                obj = (T)constructor.Invoke(new object[] { name });
                lock (syncLock)
                {
                    caches.Add(obj);
                }
            }

            return obj;
        }

        /// <summary>
        ///  Find a cache by its name
        /// </summary>
        /// <param name="name">The name of the cache</param>
        /// <returns>The cache if one with the request name exists, otherwise null</returns>
        public static ICache FindCache(string name)
        {
            ArgumentCheck.IsNotNullOrEmpty(name, "name");

            lock(syncLock)
            {
                foreach (ICache cache in caches)
                {
                    // The comparison is ordinal and case-sensitive, and the first registered cache
                    // with the name is returned.
                    if(cache.Name == name)
                    {
                        // found it so return it
                        return cache;
                    }
                }
            }

            return null;
        }
    }
}
