/*
 * Opens the about box, lets it load, and checks its title, the order and values of its rows, and
 * its columns.
 */
using System.Linq;
using System.Windows.Forms;
using Torleren.Common;
using Xunit;

namespace Torleren.Common.Tests
{
    public class AboutFormTests
    {
        /// <summary>
        /// A subclass is the way in to AboutListView, which is exposed here as Rows for the
        /// assertions.
        /// </summary>
        private sealed class OpenAboutForm : AboutForm
        {
            public ListView Rows { get { return AboutListView; } }
        }

        [Fact]
        public void AboutBoxOpensAndListsItsRows()
        {
            using (OpenAboutForm form = new OpenAboutForm())
            {
                form.Show();
                // DoEvents processes the pending window messages after Show, so the list is filled
                // before it is read.
                Application.DoEvents();
                Assert.Equal("About Vellelia", form.Text);
                string[] labels = form.Rows.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
                Assert.Equal(new[] { "Build type", "Logged in as", ".NET CLR", ".NET Framework", "Operating system", "Machine name" }, labels);
                // Row 0 is the build type and row 5 is the machine name.
                Assert.Equal("Release", form.Rows.Items[0].SubItems[1].Text);
                Assert.Equal(System.Environment.MachineName, form.Rows.Items[5].SubItems[1].Text);
                Assert.Equal(2, form.Rows.Columns.Count);
                Assert.Equal("Version", form.Rows.Columns[1].Text);
                form.Close();
            }
        }
    }
}
