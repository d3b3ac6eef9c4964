/*
 * Checks two Net pieces without a network. Session event args built around a stub message compare
 * equal and sort by message id. Discovery items added under one another report their path, parent,
 * sibling position and lookup by id, and update these when a child is removed.
 */
using System.Collections.Generic;
using System.IO;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Discovery;
using Torleren.Platform.Net.Session;
using Xunit;

namespace Torleren.Platform.PSI.Tests
{
    public class NetTests
    {
        /// <summary>
        /// Stub message that carries only the id the test sets. Priority and version are fixed, and
        /// both serialize methods write and read nothing and return 0.
        /// </summary>
        private sealed class NumberedMessage : IMessage
        {
            public NumberedMessage(int id) { MessageId = id; }
            public int Priority { get { return 0; } }
            public int MessageId { get; private set; }
            public short Version { get { return 1; } }
            public int Serialize(BinaryWriter bw) { return 0; }
            public int Deserialize(BinaryReader br) { return 0; }
        }

        [Fact]
        public void HeldSessionEventsSortByMessageIdAndRepeatsAreOneEntry()
        {
            var held = new List<SessionEventArgs>();
            foreach (int id in new[] { 7, 3, 5 })
            {
                held.Add(new SessionEventArgs(new NumberedMessage(id)));
            }
            // Same message id 3 as an entry already in the list, but a different instance, and it
            // carries an exception.
            var repeat = new SessionEventArgs(new NumberedMessage(3), new SessionException("again"));
            // Passes only because equality goes by message id, since repeat itself was never
            // added.
            Assert.Contains(repeat, held);
            // Removes the held id-3 entry that equals repeat, so adding repeat afterwards leaves
            // one entry per id.
            held.Remove(repeat);
            held.Add(repeat);
            // Sorting goes by message id, so 7, 3, 5 with 3 re-added ends as 3, 5, 7.
            held.Sort();

            Assert.Equal(new[] { 3, 5, 7 }, held.ConvertAll(e => e.Message.MessageId));
            Assert.Same(repeat, held[0]);
            // The SessionException carried by repeat must count as a NetException.
            Assert.IsAssignableFrom<NetException>(held[0].Exception);
        }

        [Fact]
        public void DiscoveryTreeGivesPathsPositionsAndChildrenById()
        {
            var root = new DiscoveryItem("Scope1", "Scope", null);
            var cluster = new DiscoveryItem("Cluster", "Cluster1", null);
            var host1 = new DiscoveryItem("Host", "IOServer1", null);
            var host2 = new DiscoveryItem("Host", "IOServer2", null);
            root.Add(cluster);
            cluster.Add(host1);
            cluster.Add(host2);

            // The full name joins each level's second constructor argument, from the root down,
            // with slashes.
            Assert.Equal("Scope/Cluster1/IOServer2", host2.FullName);
            Assert.Same(cluster, host2.Parent);
            // Position is the index among the parent's children in the order they were added:
            // host1 is 0 and host2 is 1.
            Assert.Equal(1, host2.Position);
            Assert.True(host1.CompareTo(host2) < 0);
            Assert.Same(host2, cluster.Children.TryGetValue(host2.ItemId));

            // Removing a child moves later siblings down, so host2 goes from 1 to 0, and it
            // detaches host1 from its parent.
            cluster.Remove(host1);
            Assert.Equal(0, host2.Position);
            Assert.Null(host1.Parent);
            Assert.False(cluster.Children.Contains(host1));
        }
    }
}
