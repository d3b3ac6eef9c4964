namespace Torleren.Common.Gui.Hierarchical
{
    using System;

    /// <summary>
    /// Arguments passed to the Invoked event.
    /// </summary>
    public class InvokedEventArgs : EventArgs
    {
        /// <summary>
        ///     The associated data object.
        /// </summary>
        private readonly IHierarchyData data;

        /// <summary>
        /// Initializes a new instance of the InvokedEventArgs class.
        /// </summary>
        /// <param name="data">The associated data object.</param>
        public InvokedEventArgs(IHierarchyData data)
        {
            // The data object is fixed when the arguments are built; ChildData and RenameChildData
            // can be set later by handlers.
            this.data = data;
        }

        /// <summary>
        /// Gets the associated data object.
        /// </summary>
        public IHierarchyData Data
        {
            get { return data; }
        }

        /// <summary>
        /// Gets or sets the data item that should be selected after this event.
        /// </summary>
        public IHierarchyData ChildData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the database item selected after this event should be renamed after the view is updated.
        /// </summary>
        public bool RenameChildData { get; set; }
    }
}
