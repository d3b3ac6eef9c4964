/*
 * Holds the resource hierarchy as a list of root nodes plus an index from dotted full name to node
 * that ignores case. AddByFullName walks or builds the path one segment at a time and indexes each
 * node it creates. DeleteResource unlinks leaves and prunes ancestors left as empty virtual nodes.
 * The iterators and FindByFullName read the result.
 */
using Torleren.Platform.PSI;
using System;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    public class ResourceTree
    {
        #region Fields

        /// <summary>
        /// Top-level resources only; deeper nodes are reached through Children.
        /// </summary>
        private List<Resource> _root = new List<Resource>();
        /// <summary>
        /// Each node created by AddByFullName, keyed by its full name and ignoring case.
        /// </summary>
        private Dictionary<string, Resource> _fullNameLookup = new Dictionary<string, Resource>(StringComparer.InvariantCultureIgnoreCase);
        #endregion //Fields

        public int Count
        {
            // Counts indexed nodes at all levels, not just the roots.
            get { return _fullNameLookup.Count; }
        }

        #region Public Methods
        public Resource AddByFullName(string fullName, string description, string defaultState)
        {
            // An existing resource is returned as is, without updating its description or default
            // state.
            Resource resource = FindByFullName(fullName);
            if (resource != null)
            {
                return resource;
            }

            List<Resource> collection = _root;
            Resource parent = null;

            // Splits on dots from the left and matches each segment against the current level's
            // children, ignoring case, creating it when absent. Example: Plant.Line1.Press on an
            // empty tree creates Plant as a root, Line1 under it and Press under Line1. Empty
            // segments between two dots are skipped.
            string nextName = fullName;
            while (!string.IsNullOrEmpty(nextName))
            {
                int dot = nextName.IndexOf('.');
                string segment;

                if (dot != -1)
                {
                    segment = nextName.Substring(0, dot);
                    nextName = nextName.Substring(dot + 1);
                }
                else
                {
                    segment = nextName;
                    nextName = null;
                }
                //Get rig of the leading and trailing blank characters
                segment.Trim();
                if (string.IsNullOrEmpty(segment))
                    continue;

                bool found = false;
                foreach (Resource p in collection)
                {
                    if (string.Compare(p.Name, segment, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        found = true;
                        resource = p;
                        parent = p;
                        collection = p.Children;
                        break;
                    }
                }
                if (!found)
                {
                    // New intermediate nodes get no default state, so they stay virtual until
                    // added under their own full name.
                    resource = new Resource(segment, parent);
                    collection.Add(resource);
                    collection = resource.Children;
                    parent = resource;
                    _fullNameLookup.Add(resource.FullName(), resource);
                }

                // Only the node whose full name equals the requested one receives the description
                // and default state.
                if (string.Compare(fullName, resource.FullName(), true) == 0)
                {
                    resource.Description = description;
                    resource.SetDefaultState(defaultState);
                }
            }

            return resource;
        }

        public void DeleteResource(Resource resource)
        {
            // A node with children is not unlinked. It loses its states and default name and stays
            // in the tree. Then the parent's current mode, or Automatic at the root, is applied
            // again, stamped with the current time as a UTC file time, so the mode is pushed down
            // again.
            if (resource.Children != null && resource.Children.Count > 0)
            {
                //Just make it virtual if there are children.
                resource.MakeVirtual();
                Resource parent = resource.Parent;
                if (parent != null)
                {
                    parent.SetMode(parent.Mode, (Timestamp)DateTime.Now.ToFileTimeUtc());
                }
                else
                {
                    resource.SetMode(Resource.OperatingMode.Automatic, (Timestamp)DateTime.Now.ToFileTimeUtc());
                }
            }
            else
            {
                // A leaf leaves the index and either its parent's children or the root list. If
                // that leaves a virtual parent childless, the parent is deleted too, repeating up
                // the tree.
                _fullNameLookup.Remove(resource.FullName());
                Resource parent = resource.Parent;
                if (parent != null)
                {
                    parent.Children.Remove(resource);

                    //Keep doing this until we are at the top of the tree
                    if (parent.Children.Count == 0 && parent.IsVirtual())
                        DeleteResource(parent);
                }
                else
                {
                    _root.Remove(resource);
                }
            }
        }
        /// <summary>
        /// Gets a shallow copy of the resources.  Top level resources = whole tree
        /// </summary>
        /// <returns>A List of Resources</returns>
        public List<Resource> GetShallowCopy()
        {
            List<Resource> resources = new List<Resource>();
            // A new list holding the root nodes. The nodes themselves are shared, so changes to
            // them affect the tree.
            resources.AddRange(_root);
            return resources;
        }

        public IEnumerable<Resource> IterateTopToBottom()
        {
            return IterateTopToBottom(_root);
        }

        public IEnumerable<Resource> IterateTopToBottom(List<Resource> collection)
        {
            // Lazy depth-first pre-order: each node comes before its children, e.g. Plant,
            // Plant.Line1, Plant.Line1.Press, Plant.Line2. Changing a Children list during
            // enumeration makes the List enumerator throw.
            foreach (Resource resource in collection)
            {
                yield return resource;

                foreach (Resource child in IterateTopToBottom(resource.Children))
                    yield return child;
            }
        }

        public Resource FindByFullName(string fullName)
        {
            Resource resource = null;
            // The lookup ignores case, and a miss returns null.
            _fullNameLookup.TryGetValue(fullName, out resource);
            return resource;
        }
        #endregion
    }
}
