/*
 * Tests the tag browse helpers: parsing of sort and filter syntax, ordering of entries, comparison
 * of PSI values, merging of browse results from several datasources by the reconciler, and the
 * wire round trip of one entry. Entry and Source build the fixtures, using the datasource name's
 * hash code as its id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torleren.Platform.Transport;
using Xunit;

namespace Torleren.Platform.PSI.Tests
{
    public class BrowseTests
    {
        private static TagBrowseEntry Entry(string tag, string datasource, string comment)
        {
            return new TagBrowseEntry(tag, datasource, datasource.GetHashCode(), new Dictionary<TagBrowseFieldId, IPSIValue>
            {
                { TagBrowseFieldId.TagName, new PSIValue<string>(tag) },
                { TagBrowseFieldId.Comment, new PSIValue<string>(comment) },
                { TagBrowseFieldId.DefaultSort, new PSIValue<string>(tag) },
            });
        }

        private static Tuple<DataSourceInfo, int> Source(string name, bool online, short priority, int count)
        {
            return Tuple.Create(new DataSourceInfo(name, name.GetHashCode(), online, PeerDataSourceState.Synchronized, priority), count);
        }

        [Fact]
        public void SortOrderAndFiltersAreParsedFromTheBrowseSyntax()
        {
            List<KeyValuePair<TagBrowseFieldId, bool>> order = TagBrowseHelper.BuildSortOrderExpr("comment:d");
            // "comment:d" sorts on Comment descending, and DefaultSort is appended as the
            // tie-breaker; a true Value marks the descending key.
            Assert.Equal(new[] { TagBrowseFieldId.Comment, TagBrowseFieldId.DefaultSort }, order.Select(o => o.Key).ToArray());
            Assert.True(order[0].Value);

            IEnumerable<TagBrowseEntry> entries = new[] { Entry("b", "io", "x"), Entry("a", "io", "x"), Entry("c", "io", "y") };
            TagBrowseHelper.Order(ref entries, order);
            // "c" has comment y and comes first under descending comment; "a" and "b" tie on x and
            // fall back to DefaultSort, which holds the tag name.
            Assert.Equal(new[] { "c", "a", "b" }, entries.Select(e => e.TagName));

            Assert.Equal("tag=pump1", TagBrowseHelper.PrepareFilters("pump1"));
            // A bare word becomes a tag filter; filters split at semicolons are each put in
            // parentheses and joined with "and".
            Assert.Equal("(tag=a*) and (comment=x)", TagBrowseHelper.PrepareFilters("tag=a*;comment=x"));
        }

        [Fact]
        public void ComparatorOrdersValuesOfAnUnlistedTypeBothWays()
        {
            var comparator = new IPSIValueComparator();
            IPSIValue low = new PSIValue<sbyte>(-5), high = new PSIValue<sbyte>(7);
            // Both directions are checked, so a comparator that returns a constant would fail.
            Assert.True(comparator.Compare(low, high) < 0);
            Assert.True(comparator.Compare(high, low) > 0);
        }

        [Fact]
        public void ReconcilerMergesSourcesInOrderAndPrefersTheBetterSource()
        {
            var reconciler = new TagBrowseReconciler("tag:a");
            reconciler.SetActiveSessions(2);
            reconciler.AddDataSource(Source("IO1", true, 2, 2), string.Empty);
            reconciler.AddDataSource(Source("IO2", true, 1, 2), string.Empty);
            reconciler.AddDataSource(Source("IO2", false, 0, 5), string.Empty);
            // 4 is IO1's 2 plus IO2's 2; the second IO2 call, offline with 5, does not raise it.
            Assert.Equal(4, reconciler.ExpectedTotal);

            reconciler.AddEntries(new[] { Entry("Pump", "IO1", "from 1"), Entry("Valve", "IO1", "from 1") }, string.Empty, true);
            IList<TagBrowseEntry> batch = null;
            // Pending: one of the two active sessions has reported so far.
            Assert.Equal(TagBrowseError.Pending, reconciler.GetNextBatch(10, ref batch));

            Assert.Equal(TagBrowseError.InconsistentIOServerConfiguration,
                reconciler.AddEntries(new[] { Entry("pump", "IO2", "from 2"), Entry("Fan", "IO2", "from 2") }, string.Empty, true));
            reconciler.NextBatchComplete(10);

            Assert.Equal(TagBrowseError.LastBatch, reconciler.GetNextBatch(10, ref batch));
            // Names come back in lower case and sorted by tag; the duplicate appears once.
            Assert.Equal(new[] { "fan", "pump", "valve" }, batch.Select(e => e.TagName));
            // The pump entry carries IO2's comment, so IO2, priority 1, is preferred over IO1,
            // priority 2.
            Assert.Equal("from 2", batch[1].TagFields[TagBrowseFieldId.Comment].ToString());
            // Any read after the last batch reports ReadPastTheLast.
            Assert.Equal(TagBrowseError.ReadPastTheLast, reconciler.GetNextBatch(10, ref batch));
        }

        [Fact]
        public void BrowseEntriesRoundTripThroughTheWireFormat()
        {
            var entry = Entry("Pump", "IO1", "c");
            var stream = new MemoryStream();
            int written = entry.Serialize(new BinaryWriter(stream), MessageVersion.V830_REV_0);
            // Serialize returns the number of bytes written, which must equal Size for the same
            // message version.
            Assert.Equal(entry.Size(MessageVersion.V830_REV_0), written);
            stream.Position = 0;
            var back = new TagBrowseEntry();
            back.Deserialize(new BinaryReader(stream), MessageVersion.V830_REV_0);
            Assert.Equal("Pump", back.TagName);
            Assert.Equal("IO1", back.DatasourceName);
            Assert.Equal(entry.TagFields[TagBrowseFieldId.Comment], back.TagFields[TagBrowseFieldId.Comment]);
        }
    }
}
