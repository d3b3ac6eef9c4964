/*
 * Supplies the test data behind the tree view tests: a mutable folder hierarchy, its observable
 * child collections, a data source that hands out views of them, and an action provider that
 * records each call. Folder exposes its state through the HierarchyData overrides and counts reads
 * of Children. FolderCollection raises CollectionChanged on each Add and Remove, which is how
 * additions, deletions and pastes reach the tree. FolderActions carries out menu actions by
 * changing the folders directly, or throws its Failure first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Torleren.Common.Gui.Hierarchical;

namespace Torleren.Common.Gui.Tests
{
    /// <summary>A folder tree that a test builds and changes, as a program's data source would.</summary>
    public class Folder : HierarchyData
    {
        /// <summary>
        /// Kept in a field because SetName changes it after construction and Name only reads it.
        /// </summary>
        private string name;

        public Folder(string name, Folder parent, FolderActions actions)
        {
            this.name = name;
            FolderParent = parent;
            Actions = actions;
            Items = new FolderCollection();
        }

        public Folder FolderParent { get; private set; }
        public FolderActions Actions { get; private set; }
        public FolderCollection Items { get; private set; }
        public bool Changed { get; set; }
        public bool Selectable { get; set; } = true;
        public int ChildrenRead { get; private set; }

        public override string Name { get { return name; } }
        /// <summary>
        /// The key is the folder's path, which the tests use to find nodes with strings such as
        /// "Plant.Area".
        /// </summary>
        public override string Key { get { return Path; } }
        public override IHierarchyData Parent { get { return FolderParent; } }
        /// <summary>
        /// Counts Items directly, so asking whether children exist is not recorded in ChildrenRead.
        /// </summary>
        public override bool HasChildren { get { return Items.Count > 0; } }
        public override bool HasChanged { get { return Changed; } }
        public override bool IsSelectable { get { return Selectable; } }
        public override IHierarchicalActionProvider ActionProvider { get { return Actions; } }

        public override IHierarchicalCollection Children
        {
            // Each read is counted, so tests can see when the tree actually loaded a folder's
            // children.
            get { ChildrenRead++; return Items; }
        }

        public Folder Add(string childName)
        {
            var child = new Folder(childName, this, Actions);
            // Goes through FolderCollection.Add, so the change event tells a bound tree about the
            // new child.
            Items.Add(child);
            return child;
        }

        public void SetName(string newName)
        {
            name = newName;
            // Raising the change with NameProperty lets a bound tree update the node's text after
            // a rename.
            OnPropertyChanged(new PropertyChangedEventArgs(NameProperty));
        }
    }

    public class FolderCollection : IHierarchicalCollection
    {
        private readonly List<Folder> items = new List<Folder>();

        public event EventHandler<HierarchicalCollectionChangedEventArgs> CollectionChanged;

        public int Count { get { return items.Count; } }

        public void Add(Folder item)
        {
            items.Add(item);
            raise(new HierarchicalCollectionChangedEventArgs(HierarchicalCollectionChangedAction.Add, new[] { item }, null));
        }

        public void Remove(Folder item)
        {
            items.Remove(item);
            raise(new HierarchicalCollectionChangedEventArgs(HierarchicalCollectionChangedAction.Remove, null, new[] { item }));
        }

        public IHierarchyData GetHierarchyData(object enumeratedItem)
        {
            return (IHierarchyData)enumeratedItem;
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates a copy, so handlers that add or remove items while the tree is reading
            // the collection do not break the enumeration.
            return items.ToList().GetEnumerator();
        }

        private void raise(HierarchicalCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
    }

    public class FolderSource : IHierarchicalDataSource
    {
        public FolderSource(FolderCollection roots)
        {
            Roots = roots;
        }

        public event EventHandler BeginUpdate;
        public event EventHandler EndUpdate;

        public FolderCollection Roots { get; private set; }
        public bool Disposed { get; private set; }

        public IHierarchicalDataSourceView GetHierarchicalView(string viewPath)
        {
            return new View(this, viewPath);
        }

        public void Dispose()
        {
            // Only records the call; nothing is released.
            Disposed = true;
        }

        private sealed class View : IHierarchicalDataSourceView
        {
            private readonly FolderSource source;
            private readonly string viewPath;

            public View(FolderSource source, string viewPath)
            {
                this.source = source;
                this.viewPath = viewPath;
            }

            public IHierarchicalCollection Select()
            {
                // With a null or empty view path, the roots form the top level.
                if (string.IsNullOrEmpty(viewPath))
                {
                    return source.Roots;
                }
                IHierarchyData data = HierarchicalViewFilter.ApplyFilter(viewPath, source.Roots);
                return data == null ? null : data.Children;
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>Renames, deletes, copies and pastes folders, and offers the standard menu plus a "New folder" item.</summary>
    public class FolderActions : IHierarchicalActionProvider
    {
        public Folder Copied { get; private set; }
        public Exception Failure { get; set; }
        public bool AllowRename { get; set; } = true;
        public List<string> Calls { get; } = new List<string>();

        public Collection<IHierarchicalMenuItem> GetMenuItems(IHierarchyData data)
        {
            // A new item is built on each call. Its handler adds a child named "New folder" to the
            // clicked folder and asks the tree to select it and start renaming.
            var newFolder = new CustomMenuItem("New folder", (sender, e) =>
            {
                e.ChildData = ((Folder)e.Data).Add("New folder");
                e.RenameChildData = true;
            });
            // EndGroup here and StartGroup on Rename put separators after New folder and before
            // Rename.
            newFolder.EndGroup = true;
            return new Collection<IHierarchicalMenuItem>
            {
                newFolder,
                new StandardMenuItem(HierarchicalMenuAction.Copy),
                new StandardMenuItem(HierarchicalMenuAction.Paste),
                new StandardMenuItem(HierarchicalMenuAction.Rename) { StartGroup = true },
                new StandardMenuItem(HierarchicalMenuAction.Delete),
            };
        }

        public bool CanRename(IHierarchyData data) { return AllowRename; }
        public bool CanDelete(IHierarchyData data) { return true; }
        public bool CanCopy(IHierarchyData data) { return true; }
        /// <summary>
        /// Paste stays disabled until Copy has stored a folder.
        /// </summary>
        public bool CanPaste(IHierarchyData parent) { return Copied != null; }

        public bool Rename(IHierarchyData data, string name)
        {
            // Each action records its call before fail runs, so a failing action still appears in
            // Calls but changes nothing.
            Calls.Add("Rename " + data.Name + " to " + name);
            fail();
            ((Folder)data).SetName(name);
            return true;
        }

        public bool Delete(IHierarchyData data)
        {
            Calls.Add("Delete " + data.Name);
            fail();
            var folder = (Folder)data;
            // Removing the folder from its parent's Items raises the change event that makes the
            // tree drop the node.
            folder.FolderParent.Items.Remove(folder);
            return true;
        }

        public void Copy(IHierarchyData data)
        {
            Calls.Add("Copy " + data.Name);
            fail();
            Copied = (Folder)data;
        }

        public void Paste(IHierarchyData parent)
        {
            // Adds a new, empty folder under the target with the copied folder's name; the copied
            // folder's children are not copied.
            Calls.Add("Paste into " + parent.Name);
            fail();
            ((Folder)parent).Add(Copied.Name);
        }

        private void fail()
        {
            if (Failure != null)
            {
                throw Failure;
            }
        }
    }
}
