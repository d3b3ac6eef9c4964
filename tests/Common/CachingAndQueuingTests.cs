/*
 * Exercises the named caches, the isolated-storage settings cache, the file-backed persistent
 * queue and the XPath view over the caches. Caches and queues are looked up by name in
 * process-wide registries, so names get a Guid, and the queue gets its own temp folder. The queue
 * test reopens the same folder several times to show that entries persist across instances and are
 * removed once processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using Torleren.Common.Caching;
using Torleren.Common.Queuing;
using Torleren.Common.VelleliaGraph;
using Xunit;

namespace Torleren.Common.Tests
{
    public class CachingAndQueuingTests
    {
        /// <summary>
        /// Its constructor is protected, so the tests get instances only through
        /// CacheFactory.Create.
        /// </summary>
        public class TagCache : SimpleCache<string, int>
        {
            protected TagCache(string name) : base(name) { }
        }

        private sealed class SettingsCache : IsolatedStorageCacheService
        {
            /// <summary>
            /// The flush value is passed as a function returning the given string.
            /// </summary>
            public SettingsCache(string name, string flushValue) : base(name, () => flushValue) { }
        }

        [Fact]
        public void SimpleCachesAreRegisteredByNameAndDisablingEmptiesThem()
        {
            // The Guid keeps the name unique in the shared cache registry.
            TagCache cache = CacheFactory.Create<TagCache>("Tags." + Guid.NewGuid());
            Assert.Same(cache, CacheFactory.FindCache(cache.Name));
            cache.Add("a", 1);
            cache["a"] = 2;
            int value;
            Assert.True(cache.TryGetValue("a", out value));
            Assert.Equal(2, value);
            // Add rejects an existing key, while the indexer above overwrites it.
            Assert.Throws<ArgumentException>(() => cache.Add("a", 3));

            // Disabling the cache empties it and sets Cleared. Writes made while it is disabled
            // are dropped.
            cache.Enabled = false;
            Assert.Empty(cache);
            Assert.True(cache.Cleared);
            cache["b"] = 1;
            Assert.False(cache.ContainsKey("b"));
        }

        [Fact]
        public void IsolatedStorageCacheKeepsValuesUntilTheFlushValueChanges()
        {
            string name = "CommonTests." + Guid.NewGuid();
            // Each block is a separate instance with the same name. Registrations are per
            // instance, but stored values outlive it while the flush value stays the same.
            using (SettingsCache cache = new SettingsCache(name, "v1"))
            {
                cache.Register("count", () => 41);
                Assert.Equal(41, cache.GetValue<int>("count"));
                cache.SetValue("count", 42);
            }
            using (SettingsCache cache = new SettingsCache(name, "v1"))
            {
                Assert.True(cache.IsRegistered("count") == false);
                cache.Register("count", () => 0);
                // The value 42 stored by the first instance wins over the new default of 0.
                Assert.Equal(42, cache.GetValue<int>("count"));
            }
            // A different flush value discards the stored 42, so the registered default 7 is
            // returned.
            using (SettingsCache cache = new SettingsCache(name, "v2"))
            {
                cache.Register("count", () => 7);
                Assert.Equal(7, cache.GetValue<int>("count"));
                // Reading the int entry as a string throws ArgumentException.
                Assert.Throws<ArgumentException>(() => cache.GetValue<string>("count"));
                cache.Destroy();
            }
        }

        [Fact]
        public void PersistentQueueSurvivesAReopen()
        {
            string folder = Path.Combine(Path.GetTempPath(), "CommonTests.queue." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            List<object> processed = new List<object>();
            try
            {
                using (PersistentQueue queue = PersistentQueue.Open(folder, "jobs", entry => processed.Add(entry)))
                {
                    queue.Enqueue("first");
                    queue.Enqueue(2);
                    queue.Enqueue(new Version(1, 2));
                    // An open queue is registered by name, and disposing it unregisters it while
                    // its jobs.xml file stays.
                    Assert.Same(queue, QueueManager.FindQueue("jobs"));
                }
                Assert.Null(QueueManager.FindQueue("jobs"));
                Assert.True(File.Exists(Path.Combine(folder, "jobs.xml")));

                using (PersistentQueue queue = PersistentQueue.Open(folder, "jobs", entry => processed.Add(entry)))
                {
                    Assert.Equal(3, queue.Count);
                    // Each Process call handles one entry from the front, so two calls consume
                    // "first" and 2 in that order.
                    queue.Process();
                    queue.Process();
                    Assert.Equal(new object[] { "first", 2 }, processed);
                    queue.AllowProcessing = false;
                    Assert.Throws<InvalidOperationException>(() => queue.Process());
                }
                using (PersistentQueue queue = PersistentQueue.Open(folder, "jobs", entry => { throw new ProcessingException(entry, true); }))
                {
                    Assert.Equal(new Version(1, 2), queue.Peek());
                    // With true as its second argument, the ProcessingException still ends with
                    // the failing entry gone, leaving a count of 0.
                    Assert.Throws<ProcessingException>(() => queue.Process());
                    Assert.Equal(0, queue.Count);
                }

                // A queue whose name starts another queue's name leaves that queue's file alone.
                using (PersistentQueue other = PersistentQueue.Open(folder, "jobs", entry => { }))
                    other.Enqueue("kept");
                using (PersistentQueue queue = PersistentQueue.Open(folder, "job", entry => { }))
                    Assert.Equal(0, queue.Count);
                using (PersistentQueue other = PersistentQueue.Open(folder, "jobs", entry => { }))
                    Assert.Equal("kept", other.Peek());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void XPathNavigatorWalksTheObjectGraphOfTheCaches()
        {
            TagCache cache = CacheFactory.Create<TagCache>("Graph" + Guid.NewGuid().ToString("N"));
            cache.Add("pump1", 5);

            VelleliaXPathNavigator navigator = new VelleliaXPathNavigator();
            // Caches appear as /Caching/ICache elements with a name attribute, and their entries
            // as ICacheEntry elements with a key attribute.
            XPathNavigator node = navigator.SelectSingleNode("/Caching/ICache[@name='" + cache.Name + "']/ICacheEntry[@key='pump1']");
            Assert.NotNull(node);
            Assert.Equal("ICacheEntry", node.Name);
            Assert.Equal("pump1", node.GetAttribute("key", ""));
            Assert.Equal(1, navigator.Select("/Caching/ICache[@name='" + cache.Name + "']/ICacheEntry").Count);
        }
    }
}
