namespace Torleren.Common.Gui.Hierarchical
{
    using System;

    /// <summary>
    /// The event arguments for events raised when the selected item changes.
    /// </summary>
    public class HierarchicalSelectionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the HierarchicalSelectionEventArgs class.
        /// </summary>
        /// <param name="item">The corresponding data item for the selected tree node.</param>
        public HierarchicalSelectionEventArgs(object item)
        {
            // The item can be null, for example when the selected node carries no hierarchy data.
            Item = item;
        }

        /// <summary>
        /// Gets the corresponding data item for the selected tree node.
        /// </summary>
        public object Item { get; private set; }
    }
}
