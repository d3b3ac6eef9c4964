using System.Collections.Generic;

namespace JaldeMex.TimeSchedulerControls.DataModels
{
    /// <summary>
    /// A node of the resource tree: one segment of a dotted equipment name. A virtual node stands only
    /// for a path segment, not for an equipment of its own.
    /// </summary>
    public class SchedulerResource
    {
        public SchedulerResource(ResourceTree tree, SchedulerResource parent, string name)
        {
            Tree = tree;
            Parent = parent;
            Name = name;
            Children = new List<SchedulerResource>();
        }

        public ResourceTree Tree { get; private set; }
        public SchedulerResource Parent { get; private set; }
        public string Name { get; private set; }
        public IList<SchedulerResource> Children { get; private set; }
        public bool IsVirtual { get; set; }
    }
}
