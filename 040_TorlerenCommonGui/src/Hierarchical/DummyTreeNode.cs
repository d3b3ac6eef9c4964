namespace Torleren.Common.Gui.Hierarchical
{
    using System;
    using System.Runtime.Serialization;
    using System.Windows.Forms;

    /// <summary>
    /// Very simple wrapper TreeNode class to identify dummy nodes using type testing
    /// </summary>
    [Serializable]
    class DummyTreeNode : TreeNode
    {
        #region Constructors

        /// <summary>
        /// Adds no state; the tree view tells a not-yet-loaded branch apart from real children only
        /// by testing a node's type.
        /// </summary>
        public DummyTreeNode() : base()
        {
        }

        /// <summary>
        /// Needed so serialized nodes come back as this type; otherwise they would no longer be
        /// recognized as placeholders.
        /// </summary>
        protected DummyTreeNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
