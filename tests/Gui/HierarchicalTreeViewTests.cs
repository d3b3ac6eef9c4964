using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Torleren.Common.Gui.Hierarchical;
using Xunit;

namespace Torleren.Common.Gui.Tests
{
    public class HierarchicalTreeViewTests : IDisposable
    {
        private readonly Form form = new Form { ClientSize = new Size(300, 300) };
        private readonly FolderActions actions = new FolderActions();
        private readonly FolderCollection roots = new FolderCollection();
        private readonly Folder plant;
        private readonly Folder area;
        /// <summary>
        /// The subclass can reach the protected OnMouseDown, so a right click can be faked.
        /// </summary>
        private readonly ClickableTree tree = new ClickableTree { Dock = DockStyle.Fill };

        public HierarchicalTreeViewTests()
        {
            plant = new Folder("Plant", null, actions);
            roots.Add(plant);
            area = plant.Add("Area");
            area.Add("Line 1");
            plant.Add("Store");
            form.Controls.Add(tree);
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>Opens the tree's context menu on a node as a right click does, and clicks an item.</summary>
        private sealed class ClickableTree : HierarchicalTreeView
        {
            public ToolStripItem[] OpenMenu(TreeNode node)
            {
                Rectangle bounds = node.Bounds;
                // A right button press just inside the node's bounds, 2 pixels in from its corner,
                // stands in for the user's click on that node before the menu is shown.
                OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, bounds.X + 2, bounds.Y + 2, 0));
                ContextMenuStrip.Show(this, bounds.Location);
                return ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray();
            }

            public void Click(TreeNode node, string item)
            {
                // Menu texts may carry '&' mnemonic markers, so these are stripped before
                // comparing; First throws when no item matches.
                ToolStripItem menuItem = OpenMenu(node).First(i => i.Text.Replace("&", "") == item);
                ContextMenuStrip.Close();
                menuItem.PerformClick();
                // DoEvents lets any work the click posted to the message loop finish before the
                // test asserts.
                Application.DoEvents();
            }
        }

        private TreeNode node(string path)
        {
            // Nodes are found by key with searchAllChildren, so a path such as "Plant.Area" must
            // match exactly one node at any depth.
            return tree.Nodes.Find(path, true).Single();
        }

        [Fact]
        public void BindsToTheDataSourceAndLoadsChildrenWhenExpanded()
        {
            tree.DataSource = new FolderSource(roots);

            TreeNode plantNode = node("Plant");
            Assert.Equal("Plant", plantNode.Text);
            // Before expansion the node holds one placeholder with empty text, and the folder's
            // Children has been read once.
            Assert.Single(plantNode.Nodes);
            Assert.Equal("", plantNode.Nodes[0].Text);
            Assert.Equal(1, plant.ChildrenRead);

            plantNode.Expand();
            Assert.Equal(new[] { "Area", "Store" }, plantNode.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // Area, loaded together with its parent, again gets just a placeholder until it is
            // expanded itself.
            Assert.Single(node("Plant.Area").Nodes);
            node("Plant.Area").Expand();
            Assert.Equal("Line 1", node("Plant.Area.Line 1").Text);
        }

        [Fact]
        public void ViewPathShowsThePartOfTheHierarchyBelowIt()
        {
            tree.DataSource = new FolderSource(roots);
            // With the view path set, Area's children become the top-level nodes.
            tree.ViewPath = "Plant.Area";

            Assert.Equal(new[] { "Line 1" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void FollowsItemsAddedAndRemovedInTheDataSource()
        {
            tree.DataSource = new FolderSource(roots);
            node("Plant").Expand();

            Folder silo = plant.Add("Silo");
            Assert.Equal(new[] { "Area", "Store", "Silo" }, node("Plant").Nodes.Cast<TreeNode>().Select(n => n.Text));

            // A parent not loaded yet is expanded instead, and its loading brings the new item.
            area.Add("Line 2");
            Assert.True(node("Plant.Area").IsExpanded);
            Assert.Equal(new[] { "Line 1", "Line 2" }, node("Plant.Area").Nodes.Cast<TreeNode>().Select(n => n.Text));

            // The removal goes through FolderCollection.Remove, and the tree follows that change
            // event by dropping the node.
            plant.Items.Remove(silo);
            Assert.Empty(tree.Nodes.Find("Plant.Silo", true));
        }

        [Fact]
        public void ContextMenuOffersTheProvidersItemsInGroups()
        {
            tree.DataSource = new FolderSource(roots);

            ToolStripItem[] items = tree.OpenMenu(node("Plant"));
            tree.ContextMenuStrip.Close();

            // The empty texts are the separators produced by New folder's EndGroup and Rename's
            // StartGroup.
            Assert.Equal(new[] { "New folder", "", "Copy", "Paste", "", "Rename", "Delete" }, items.Select(i => i.Text.Replace("&", "")));
            Assert.IsType<ToolStripSeparator>(items[1]);
            Assert.False(items[3].Enabled); // nothing copied yet
            Assert.NotNull(((ToolStripMenuItem)items[2]).Image);
        }

        [Fact]
        public void CopyAndPasteRunThroughTheActionProvider()
        {
            tree.DataSource = new FolderSource(roots);
            node("Plant").Expand();

            tree.Click(node("Plant.Area"), "Copy");
            tree.Click(node("Plant.Store"), "Paste");

            // Paste adds a folder named after the copied one under Store, so a node keyed
            // "Plant.Store.Area" appears.
            Assert.Equal(new[] { "Copy Area", "Paste into Store" }, actions.Calls);
            Assert.Equal("Area", node("Plant.Store.Area").Text);
        }

        [Fact]
        public void DeleteAsksFirstAndRemovesTheNodeThroughTheActionProvider()
        {
            tree.DataSource = new FolderSource(roots);
            node("Plant").Expand();

            // Each answer must exist before the click, because the confirmation blocks until a
            // button is pressed.
            ModalDialog refused = ModalDialog.Answer("No");
            tree.Click(node("Plant.Store"), "Delete");
            // Refusing the prompt keeps Delete from reaching the action provider at all.
            Assert.Empty(actions.Calls);
            Assert.Contains("Are you sure you want to delete 'Store'?", refused.Text);

            ModalDialog confirmed = ModalDialog.Answer("Yes");
            tree.Click(node("Plant.Store"), "Delete");
            Assert.Equal("Confirm Delete", confirmed.Caption);
            Assert.Equal(new[] { "Delete Store" }, actions.Calls);
            Assert.Empty(tree.Nodes.Find("Plant.Store", true));
        }

        [Fact]
        public void AFailingActionIsReportedAndLeavesTheTreeAsItWas()
        {
            tree.DataSource = new FolderSource(roots);
            node("Plant").Expand();
            actions.Failure = new InvalidOperationException("store is locked");

            // Both timers run at once, and each waits for a dialog that shows its own button. The
            // Yes answer takes the confirmation, and the OK answer takes the error box that
            // follows.
            ModalDialog.Answer("Yes");
            ModalDialog error = ModalDialog.Answer("OK");
            tree.Click(node("Plant.Store"), "Delete");

            Assert.Equal("Vellelia", error.Caption);
            Assert.Contains("Could not delete 'Store': store is locked", error.Text);
            // FolderActions throws before changing anything, so the node is still there.
            Assert.Equal("Store", node("Plant.Store").Text);
        }

        [Fact]
        public void RenameEditsTheLabelAndRenamesThroughTheActionProvider()
        {
            tree.DataSource = new FolderSource(roots);
            node("Plant").Expand();
            object updated = null;
            tree.SelectionUpdated += (sender, e) => updated = e.Item;

            tree.Click(node("Plant.Store"), "Rename");
            // The label editor is found as the tree's only visible TextBox child.
            TextBox editor = tree.Controls.OfType<TextBox>().Single(t => t.Visible);
            editor.Text = "Warehouse";
            // EndEdit(false) commits the edit rather than cancelling it.
            node("Plant.Store").EndEdit(false);
            Application.DoEvents();

            Assert.Equal(new[] { "Rename Store to Warehouse" }, actions.Calls);
            Assert.Equal("Warehouse", node("Plant.Store").Text);
            // Store is the last of Plant's items (Area, Store), so SelectionUpdated carries the
            // renamed folder.
            Assert.Same(plant.Items.Cast<Folder>().Last(), updated);
        }

        [Fact]
        public void RenameIsRefusedWhereTheActionProviderDoesNotAllowIt()
        {
            tree.DataSource = new FolderSource(roots);
            actions.AllowRename = false;

            Assert.False(tree.OpenMenu(node("Plant")).Single(i => i.Text.Replace("&", "") == "Rename").Enabled);
            tree.ContextMenuStrip.Close();
            // Even a direct BeginEdit opens no editor when CanRename returns false.
            node("Plant").BeginEdit();
            Application.DoEvents();
            Assert.DoesNotContain(tree.Controls.OfType<TextBox>(), t => t.Visible);
        }

        [Fact]
        public void ACustomItemRunsItsHandlerAndSelectsTheItemThatItAdds()
        {
            tree.DataSource = new FolderSource(roots);
            node("Plant").Expand();

            tree.Click(node("Plant.Store"), "New folder");

            // The handler set ChildData and RenameChildData, so the new folder is selected and its
            // label editor is opened.
            Assert.Equal("Plant.Store.New folder", tree.SelectedTreeNode.Data.Path);
            Assert.Contains(tree.Controls.OfType<TextBox>(), t => t.Visible);
        }
    }
}
