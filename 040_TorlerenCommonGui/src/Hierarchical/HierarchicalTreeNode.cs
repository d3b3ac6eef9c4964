using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// A cacheable hierarchical tree node.
	/// </summary>
	[Serializable]
	public class HierarchicalTreeNode : TreeNode
	{
		private readonly IHierarchyData _data;

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchicalTreeNode"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		public HierarchicalTreeNode(IHierarchyData data)
		{
			// The data must not be null, because initializeProperties reads it straight away.
			this._data = data;

			this.initializeProperties();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchicalTreeNode"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected HierarchicalTreeNode(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Gets the hierarchy data.
		/// </summary>
		public IHierarchyData Data
		{
			get { return this._data; }
		}

		/// <summary>
		/// Initializes the TreeNode properties.
		/// </summary>
		private void initializeProperties()
		{
			this.Text = this._data.Name;
			this.ImageKey = this._data.ImageKey;
			this.SelectedImageKey = this._data.SelectedImageKey;
			// Name comes from Key, which HierarchyData returns as null by default, so keyed
			// lookups in the node collection find nothing unless Key is overridden.
			this.Name = this._data.Key;
		}
	}
}
