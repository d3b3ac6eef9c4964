/*
 * Drives a client-side tag browse against a loopback host that holds three tags. It opens the
 * browse sorted by tag name ascending, then steps through it with First and Next, reading the tag
 * name field at each position. It checks that the walk ends with ReadPastTheLast and that the
 * names come back in order. Each proxy call returns a task that Run enqueues and waits on before
 * its status is read.
 */
using System.Collections.Generic;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Client.Tests
{
    public class TagBrowseTests
    {
        [Fact]
        public void BrowsesTheTagsOfTheClusterInSortOrder()
        {
            using (var loop = new PsiLoopback())
            {
                // Tags are added in a non-sorted order, so the sorted result below shows the
                // browse sorted them rather than keeping insertion order.
                foreach (var name in new[] { "Valve2", "Pump1", "Tank3" })
                    loop.DataSource.Add(name, 0.0);
                // The host browses once its cluster session is up.
                loop.Resolved("Pump1");

                var browse = new TagBrowseProxy(loop.UserQueue, 0, loop.Client);
                // The sort argument joins the field name, a colon and the ascending notation; the
                // other arguments are left empty or false.
                var open = browse.Open(new TagBrowseOpenInputData("", "", TagBrowseField.TagName + ":" + SortNotation.Ascending, "", false));
                Run(open);
                Assert.Equal(TagBrowseError.OK, open.Prop2);

                var names = new List<string>();
                var step = browse.First();
                Run(step);
                // First and Next move the cursor and report through Prop1; GetField then reads the
                // field at the current position.
                while (step.Prop1 == TagBrowseError.OK)
                {
                    IPSIValue value;
                    Assert.Equal(TagBrowseError.OK, browse.GetField(TagBrowseFieldId.TagName, out value));
                    names.Add(value.GetAsString(0));
                    step = browse.Next();
                    Run(step);
                }
                Assert.Equal(TagBrowseError.ReadPastTheLast, step.Prop1);
                // Names are compared in lower case, so the check holds whatever case the browse
                // returns them in.
                Assert.Equal(new[] { "pump1", "tank3", "valve2" }, names.ConvertAll(n => n.ToLower()));

                var close = browse.Close();
                Run(close);
                Assert.Equal(TagBrowseError.OK, close.Prop1);

                // A value that starts with a logical operator's name is still one value.
                Assert.Equal(TagBrowseError.TB_ERR_OK, TagBrowseValidator.ValidateFilters("tag=orange"));
            }
        }
    }
}
