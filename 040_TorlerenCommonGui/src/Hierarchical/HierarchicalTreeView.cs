namespace Torleren.Common.Gui.Hierarchical
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Torleren.Common.Globalization;

    /// <summary>
    /// A TreeView control that supports hierarchical data binding.
    /// </summary>
    public class HierarchicalTreeView : TreeView, IHierarchicalTreeView
    {
        /// <summary>
        /// Delegate for refreshing the tree.
        /// </summary>
        /// <param name="selectedNode">The selected node.</param>
        private delegate void SortTreeDelegate(TreeNode selectedNode);

        /// <summary>
        /// The SelectionChanged event.
        /// </summary>
        private EventHandler<HierarchicalSelectionEventArgs> selectionChanged;

        /// <summary>
        /// The SelectionUpdated event.
        /// </summary>
        private EventHandler<HierarchicalSelectionEventArgs> selectionUpdated;

        /// <summary>
        /// The data source containing the hierarchical data.
        /// </summary>
        private IHierarchicalDataSource dataSource;

        /// <summary>
        /// The map path defining the part of the hierarchy to display.
        /// </summary>
        private string viewPath;

        /// <summary>
        /// If true, data items are only loaded when the nodes are expanded.
        /// </summary>
        private bool lazyLoading = true;

        /// <summary>
        /// The current tree node.
        /// </summary>
        private TreeNode currentNode;

        /// <summary>
        /// Initializes a new instance of the HierarchicalTreeView class.
        /// </summary>
        public HierarchicalTreeView()
        {
            // Each instance gets its own image list, so icons resolved for this tree are cached
            // per control and looked up by key.
            ImageList = new ImageList();
            // Label editing is on by default; OnBeforeLabelEdit still cancels it per node unless
            // the action provider allows a rename.
            LabelEdit = true;
            // The menu is filled from the selected node's action provider each time it opens.
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Opening += onContextMenuOpening;
        }

        /// <summary>
        /// Occurs when the selected item has changed.
        /// </summary>
        public event EventHandler<HierarchicalSelectionEventArgs> SelectionChanged
        {
            add
            {
                selectionChanged += value;
            }

            remove
            {
                selectionChanged -= value;
            }
        }

        /// <summary>
        /// Occurs when the selected item has been updated.
        /// </summary>
        public event EventHandler<HierarchicalSelectionEventArgs> SelectionUpdated
        {
            add
            {
                selectionUpdated += value;
            }

            remove
            {
                selectionUpdated -= value;
            }
        }

        /// <summary>
        /// Gets or sets the data source that contains the hierarchical data.
        /// </summary>
        [DefaultValue(null)]
        public IHierarchicalDataSource DataSource
        {
            get
            {
                return dataSource;
            }

            set
            {
                // The previous data source is disposed when replaced, so the control owns whatever
                // source is assigned to it.
                if (dataSource != null)
                {
                    dataSource.Dispose();
                }

                dataSource = value;
                // Assigning null clears the tree, because initializeDataSource always empties the
                // nodes first.
                initializeDataSource();
            }
        }

        /// <summary>
        /// Gets the selected tree node.
        /// </summary>
        public HierarchicalTreeNode SelectedTreeNode
        {
            get
            {
                return SelectedNode as HierarchicalTreeNode;
            }
        }

        /// <summary>
        /// Gets or sets the view path within the hierarchy to display.
        /// </summary>
        [DefaultValue(null)]
        public string ViewPath
        {
            get
            {
                return viewPath;
            }

            set
            {
                viewPath = value;
                // Changing the path rebuilds the whole tree from the current data source.
                initializeDataSource();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data items are only loaded when the
        /// nodes are expanded.
        /// </summary>
        [DefaultValue(true)]
        public bool LazyLoading
        {
            get
            {
                return lazyLoading;
            }

            set
            {
                // Only nodes added after the change follow the new setting; nodes already in the
                // tree keep their placeholder or loaded children.
                lazyLoading = value;
            }
        }

        /// <summary>
        /// Deletes the specified tree node and its underlying data item.
        /// </summary>
        /// <param name="treeNode">The tree node.</param>
        public void Delete(HierarchicalTreeNode treeNode)
        {
            // Nodes without an action provider cannot be deleted, and no confirmation is shown for
            // them.
            if (treeNode.Data.ActionProvider == null)
            {
                return;
            }

            string message = AssemblyResources.GetString("HierarchicalTreeView.DeleteText", treeNode.Text);
            string caption = AssemblyResources.GetString("HierarchicalTreeView.DeleteCaption");
            var options = (MessageBoxOptions)0;
            // The message box follows the parent's right-to-left setting, so Parent must be set
            // when this runs.
            if (Parent.RightToLeft == RightToLeft.Yes)
            {
                options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }

            if (MessageBox.Show(this, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, options) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                // The node leaves the tree only when the provider reports success; a false result
                // leaves it in place with no message.
                if (treeNode.Data.ActionProvider.Delete(treeNode.Data))
                {
                    treeNode.Remove();
                }
            }
            catch (Exception e)
            {
                showError(AssemblyResources.GetString("HierarchicalTreeView.DeleteError", treeNode.Text, e.Message));
            }
        }

        /// <summary>
        /// Copies the specified tree node and its underlying data item.
        /// </summary>
        /// <param name="treeNode">The tree node.</param>
        public void Copy(HierarchicalTreeNode treeNode)
        {
            if (treeNode == null)
            {
                return;
            }

            if (treeNode.Data.ActionProvider != null)
            {
                try
                {
                    treeNode.Data.ActionProvider.Copy(treeNode.Data);
                }
                catch (Exception e)
                {
                    showError(AssemblyResources.GetString("HierarchicalTreeView.CopyError", treeNode.Text, e.Message));
                }
            }
        }

        /// <summary>
        /// Pastes the contents of the clipboard into the specified tree node and its underlying data item.
        /// </summary>
        /// <param name="treeNode">The tree node.</param>
        public void Paste(HierarchicalTreeNode treeNode)
        {
            if (treeNode == null)
            {
                return;
            }

            // A node without an action provider silently ignores paste.
            if (treeNode.Data.ActionProvider == null)
            {
                return;
            }

            try
            {
                treeNode.Data.ActionProvider.Paste(treeNode.Data);
            }
            catch (Exception e)
            {
                showError(AssemblyResources.GetString("HierarchicalTreeView.PasteError", treeNode.Text, e.Message));
            }
        }

        /// <summary>
        /// Add the specified item to the tree.
        /// </summary>
        /// <param name="itemData">The item to add.</param>
        /// <param name="parent">The parent node to add the item to.</param>
        /// <returns>The added tree node.</returns>
        public TreeNode AddNode(IHierarchyData itemData, TreeNode parent)
        {
            var node = new HierarchicalTreeNode(itemData);
            // Both the normal and the selected icon are resolved before the node is shown, so the
            // keys are already in the image list when the node draws.
            HierarchicalImageList.AddIconFromKey(ImageList, itemData.ImageKey, itemData.ImageProvider);
            HierarchicalImageList.AddIconFromKey(ImageList, itemData.SelectedImageKey, itemData.ImageProvider);
            if (parent == null)
            {
                Nodes.Add(node);
            }
            else
            {
                parent.Nodes.Add(node);
            }

            // In lazy mode a single placeholder child gives the node an expand button without
            // loading its children; OnBeforeExpand swaps it for the real children.
            if (itemData.HasChildren)
            {
                if (lazyLoading)
                {
                    node.Nodes.Add(new DummyTreeNode());
                }
                else
                {
                    // Without lazy loading the whole subtree is built at once, recursively,
                    // through AddNode.
                    addNodes(node.Data.Children, node);
                }
            }

            // This handler, and the PropertyChanged handler below, are detached by
            // disposeEventHandlers when the tree is rebuilt or disposed.
            node.Data.Children.CollectionChanged += onCollectionChanged;

            if (itemData.HasChanged)
            {
                node.ForeColor = Color.Blue;
            }

            // The gray of a non-selectable item wins over the blue of a changed one, because it is
            // set after.
            if (!itemData.IsSelectable)
            {
                node.ForeColor = Color.Gray;
            }

            if (itemData.AutoExpand)
            {
                // Expanding here runs OnBeforeExpand, so in lazy mode an auto-expanded item loads
                // its children at once.
                node.Expand();
            }

            itemData.PropertyChanged += onPropertyChanged;

            return node;
        }

        /// <summary>
        /// Handles the BeforeExpand event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            // Only a node whose sole child is the placeholder is loaded; a node already loaded
            // expands as it is.
            if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0] is DummyTreeNode)
            {
                BeginUpdate();
                e.Node.Nodes.Clear();
                HierarchicalTreeNode node = e.Node as HierarchicalTreeNode;
                if (node != null)
                {
                    addNodes(node.Data.Children, node);
                }

                // Because EndUpdate is not in a finally block, an exception while loading the
                // children leaves drawing suspended.
                EndUpdate();
            }

            base.OnBeforeExpand(e);
        }

        /// <summary>
        /// Handles the MouseDown event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // A right click selects the node under the pointer, so a context menu acts on the node
            // that was clicked.
            if (e.Button == MouseButtons.Right)
            {
                TreeNode node = GetNodeAt(e.X, e.Y);
                if (node != null)
                {
                    SelectedNode = node;
                }
            }
        }

        /// <summary>
        /// Handles the OnBeforeLabelEdit event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);

            // Editing is refused unless the node has an action provider that allows a rename.
            bool cancel = true;
            HierarchicalTreeNode node = e.Node as HierarchicalTreeNode;
            if (node != null && node.Data.ActionProvider != null)
            {
                cancel = !node.Data.ActionProvider.CanRename(node.Data);
            }

            e.CancelEdit = cancel;
        }

        /// <summary>
        /// Handles the OnAfterLabelEdit event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);

            bool cancel = true;
            HierarchicalTreeNode node = e.Node as HierarchicalTreeNode;
            if (node != null && node.Data.ActionProvider != null && e.Label != null)
            {
                try
                {
                    // If Rename throws, cancel stays true, so the old label is kept and
                    // SelectionUpdated is not raised.
                    cancel = !node.Data.ActionProvider.Rename(node.Data, e.Label);
                }
                catch (Exception ex)
                {
                    showError(AssemblyResources.GetString("HierarchicalTreeView.RenameError", node.Text, ex.Message));
                }

                if (!cancel)
                {
                    OnSelectionUpdated(new HierarchicalSelectionEventArgs(node.Data.Item));
                }
            }

            e.CancelEdit = cancel;
        }

        /// <summary>
        /// Handles the AfterSelect event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            var node = SelectedNode as HierarchicalTreeNode;
            // A click on a non-selectable node puts the selection back on the previous node; that
            // assignment raises AfterSelect again for that node.
            if (node != null && !node.Data.IsSelectable)
            {
                SelectedNode = currentNode;
                return;
            }

            // The last node that could be selected is kept, so a refused selection has somewhere
            // to go back to.
            currentNode = SelectedNode;

            base.OnAfterSelect(e);

            if (selectionChanged != null)
            {
                object data = null;
                if (node != null)
                {
                    data = node.Data.Item;
                }

                // The event carries null when the selected node is not a HierarchicalTreeNode.
                selectionChanged(this, new HierarchicalSelectionEventArgs(data));
            }
        }

        /// <summary>
        /// Handles the SelectionUpdated event.
        /// </summary>
        /// <param name="e">The arguments.</param>
        protected virtual void OnSelectionUpdated(HierarchicalSelectionEventArgs e)
        {
            if (selectionUpdated != null)
            {
                selectionUpdated(this, e);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release managed and unmanaged resources; false to release only unmanaged resources.</param> 
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposeEventHandlers(Nodes);
                if (dataSource != null)
                {
                    dataSource.Dispose();
                    dataSource = null;
                }

                // The base class is disposed only when disposing is true.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Initializes the data source.
        /// </summary>
        private void initializeDataSource()
        {
            BeginUpdate();

            try
            {
                // Handlers are detached before the nodes are cleared; afterwards the old nodes can
                // no longer be reached to unsubscribe them.
                disposeEventHandlers(Nodes);
                Nodes.Clear();

                if (dataSource != null)
                {
                    IHierarchicalDataSourceView view = dataSource.GetHierarchicalView(viewPath);
                    if (view != null)
                    {
                        IHierarchicalCollection collection = view.Select();
                        if (collection != null)
                        {
                            addNodes(collection, null);
                            // The root collection is subscribed through a lambda, so the
                            // disposeEventHandlers routine does not detach it.
                            collection.CollectionChanged += (object o, HierarchicalCollectionChangedEventArgs args) => onCollectionChanged(o, args);
                        }
                    }

                    // The source's update events map onto BeginUpdate and EndUpdate, so a batch of
                    // changes from the source repaints once.
                    dataSource.BeginUpdate += onBeginUpdate;
                    dataSource.EndUpdate += onEndUpdate;
                }
            }
            catch (Exception)
            {
                // Any failure while building the tree ends in this one message, and the rest of
                // the tree is left unbuilt.
                showError("Failed to initialize data source.");
            }

            EndUpdate();
        }

        /// <summary>
        /// Handles the BeginUpdate event.
        /// </summary>
        /// <param name="sender">The data source.</param>
        /// <param name="e">The event arguments.</param>
        private void onBeginUpdate(object sender, EventArgs e)
        {
            BeginUpdate();
        }

        /// <summary>
        /// Handles the EndUpdate event.
        /// </summary>
        /// <param name="sender">The data source.</param>
        /// <param name="e">The event arguments.</param>
        private void onEndUpdate(object sender, EventArgs e)
        {
            EndUpdate();
        }

        /// <summary>
        /// Adds the contents of the given data source to the view.
        /// </summary>
        /// <param name="collection">The hierarchical data collection.</param>
        /// <param name="parent">The parent node in the tree.</param>
        private void addNodes(IHierarchicalCollection collection, TreeNode parent)
        {
            // The collection supplies the hierarchy data for each of its items; items are added in
            // enumeration order.
            foreach (object item in collection)
            {
                IHierarchyData itemData = collection.GetHierarchyData(item);
                AddNode(itemData, parent);
            }
        }

        /// <summary>
        /// Displays an error message box.
        /// </summary>
        /// <param name="message">The error message.</param>
        private void showError(string message)
        {
            var options = (MessageBoxOptions)0;
            if (Parent.RightToLeft == RightToLeft.Yes)
            {
                options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }

            MessageBox.Show(this, message, AssemblyResources.GetString("HierarchicalTreeView.VelleliaCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);
        }

        /// <summary>
        /// Handles changes to the children of a parent node.
        /// </summary>
        /// <param name="sender">The collection.</param>
        /// <param name="e">The event arguments.</param>
        private void onCollectionChanged(object sender, HierarchicalCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case HierarchicalCollectionChangedAction.Add:
                    {
                        var newItem = e.NewItems[0] as IHierarchyData;
                        if ((newItem != null) && (newItem.Parent != null))
                        {
                            // The parent is found by its key through the whole tree; no match or
                            // more than one match means the item is not shown.
                            TreeNode[] nodes = Nodes.Find(newItem.Parent.Key, true);
                            if (nodes.Length == 1)
                            {
                                TreeNode node = nodes[0];
                                // A parent that is still collapsed and unloaded is expanded
                                // instead, and loading its children picks up the new item, so it
                                // is not added twice.
                                if (!node.IsExpanded && node.Nodes.Count == 1 && node.Nodes[0] is DummyTreeNode)
                                {
                                    node.Expand();
                                    return;
                                }

                                AddNode(newItem, node);
                            }
                        }
                    }

                    break;

                case HierarchicalCollectionChangedAction.Remove:
                    {
                        // Only the first item in the event is handled, for removals as for
                        // additions.
                        var oldItem = e.OldItems[0] as IHierarchyData;
                        if (oldItem != null)
                        {
                            TreeNode[] nodes = Nodes.Find(oldItem.Key, true);
                            if (nodes.Length == 1)
                            {
                                // Only the item's PropertyChanged handler is detached; the
                                // handlers on its children's collections stay attached.
                                oldItem.PropertyChanged -= onPropertyChanged;
                                nodes[0].Remove();
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Removes all event handlers.
        /// </summary>
        /// <param name="nodes">The collect of tree nodes.</param>
        private void disposeEventHandlers(TreeNodeCollection nodes)
        {
            // This runs again at every level of the recursion; removing handlers that are no
            // longer attached does nothing.
            if (dataSource != null)
            {
                dataSource.BeginUpdate -= onBeginUpdate;
                dataSource.EndUpdate -= onEndUpdate;
            }

            foreach (TreeNode item in nodes)
            {
                HierarchicalTreeNode node = item as HierarchicalTreeNode;
                if (node != null)
                {
                    node.Data.PropertyChanged -= onPropertyChanged;
                    node.Data.Children.CollectionChanged -= onCollectionChanged;
                }

                disposeEventHandlers(item.Nodes);
            }
        }

        /// <summary>
        /// Fills the context menu with the menu items of the selected node; a node without any
        /// gets no menu.
        /// </summary>
        /// <param name="sender">The context menu.</param>
        /// <param name="e">The event arguments.</param>
        private void onContextMenuOpening(object sender, CancelEventArgs e)
        {
            var menu = (ContextMenuStrip)sender;
            menu.Items.Clear();
            HierarchicalTreeNode node = SelectedTreeNode;
            if (node != null && node.Data.ActionProvider != null)
            {
                addMenuItems(menu.Items, node.Data.ActionProvider.GetMenuItems(node.Data), node);
            }

            e.Cancel = menu.Items.Count == 0;
        }

        /// <summary>
        /// Converts the menu items into system menu items, with a separator between groups.
        /// </summary>
        /// <param name="target">The system menu items to add to.</param>
        /// <param name="items">The menu items.</param>
        /// <param name="node">The node that the menu acts on.</param>
        private void addMenuItems(ToolStripItemCollection target, IEnumerable<IHierarchicalMenuItem> items, HierarchicalTreeNode node)
        {
            if (items == null)
            {
                return;
            }

            bool groupEnded = false;
            foreach (IHierarchicalMenuItem item in items)
            {
                if ((item.StartGroup || groupEnded) && target.Count > 0)
                {
                    target.Add(new ToolStripSeparator());
                }

                groupEnded = item.EndGroup;
                var menuItem = new ToolStripMenuItem(item.Text);
                if (item.ImageProvider != null && !string.IsNullOrEmpty(item.ImageKey))
                {
                    Icon icon = item.ImageProvider.ResolveImage(item.ImageKey);
                    if (icon != null)
                    {
                        menuItem.Image = icon.ToBitmap();
                    }
                }

                var standardItem = item as IStandardMenuItem;
                var customItem = item as ICustomMenuItem;
                if (standardItem != null)
                {
                    HierarchicalMenuAction action = standardItem.Action;
                    menuItem.Enabled = canRun(action, node.Data);
                    menuItem.Click += (s, args) => run(action, node);
                }
                else if (customItem != null)
                {
                    menuItem.Enabled = customItem.Enabled;
                    addMenuItems(menuItem.DropDownItems, customItem.MenuItems, node);
                    if (menuItem.DropDownItems.Count == 0)
                    {
                        menuItem.Click += (s, args) => invoke(customItem, node);
                    }
                }

                target.Add(menuItem);
            }
        }

        /// <summary>
        /// Asks the action provider whether the standard action is allowed on the data.
        /// </summary>
        private static bool canRun(HierarchicalMenuAction action, IHierarchyData data)
        {
            switch (action)
            {
                case HierarchicalMenuAction.Rename:
                    return data.ActionProvider.CanRename(data);
                case HierarchicalMenuAction.Delete:
                    return data.ActionProvider.CanDelete(data);
                case HierarchicalMenuAction.Copy:
                    return data.ActionProvider.CanCopy(data);
                default:
                    return data.ActionProvider.CanPaste(data);
            }
        }

        /// <summary>
        /// Carries out the standard action on the node.
        /// </summary>
        private void run(HierarchicalMenuAction action, HierarchicalTreeNode node)
        {
            switch (action)
            {
                case HierarchicalMenuAction.Rename:
                    node.BeginEdit();
                    break;
                case HierarchicalMenuAction.Delete:
                    Delete(node);
                    break;
                case HierarchicalMenuAction.Copy:
                    Copy(node);
                    break;
                case HierarchicalMenuAction.Paste:
                    Paste(node);
                    break;
            }
        }

        /// <summary>
        /// Invokes the custom menu item on the node's data, then selects the item that the handler
        /// names, and starts renaming it if the handler asks for that.
        /// </summary>
        private void invoke(ICustomMenuItem item, HierarchicalTreeNode node)
        {
            var args = new InvokedEventArgs(node.Data);
            item.Invoke(args);
            if (args.ChildData == null)
            {
                return;
            }

            TreeNode[] nodes = Nodes.Find(args.ChildData.Key, true);
            if (nodes.Length == 1)
            {
                SelectedNode = nodes[0];
                if (args.RenameChildData)
                {
                    nodes[0].BeginEdit();
                }
            }
        }

        /// <summary>
        /// Resort the tree nodes when new node is added.
        /// </summary>
        /// <param name="selectedNode">The selected node.</param>
        private void SortTree(TreeNode selectedNode)
        {
            Sort();
            SelectedNode = selectedNode;
        }

        /// <summary>
        /// Handles property change notifications.
        /// </summary>
        /// <param name="sender">The item whose property has changed.</param>
        /// <param name="e">The event arguments.</param>
        private void onPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as IHierarchyData;
            if (item == null)
            {
                return;
            }

            // Nodes are found by the item's key; a key that matches no node or several nodes is
            // ignored.
            TreeNode[] nodes = Nodes.Find(item.Key, true);
            if (nodes.Length != 1)
            {
                return;
            }

            TreeNode node = nodes[0];
            switch (e.PropertyName)
            {
                case "HasChanged":
                    node.ForeColor = item.HasChanged ? Color.Blue : Color.Black;
                    break;

                case "Name":
                    node.Text = item.Name;
                    // Sorting is queued with BeginInvoke so it runs after this notification
                    // returns; the node selected at that moment is selected again after the sort.
                    this.BeginInvoke(new SortTreeDelegate(SortTree), SelectedNode);
                    break;

                case "ImageKey":
                    // A new image key is resolved into the image list before the node uses it.
                    HierarchicalImageList.AddIconFromKey(ImageList, item.ImageKey, item.ImageProvider);
                    node.ImageKey = item.ImageKey;
                    break;

                case "SelectedImageKey":
                    HierarchicalImageList.AddIconFromKey(ImageList, item.SelectedImageKey, item.ImageProvider);
                    node.SelectedImageKey = item.SelectedImageKey;
                    break;
            }
        }
    }
}
