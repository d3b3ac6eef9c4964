namespace Torleren.Vellelia.Knowledge.Server
{
	using System;

	using Torleren.Vellelia.Framework;
	using Torleren.Vellelia.General.Common;
	using Torleren.Vellelia.General.Server;

	/// <summary>
	/// Represents a document.
	/// </summary>
	[ItemDisplay("Knowledge Document", @"Knowledge Items", @"Resources.Icons.Document.ico")]
	[ParentAllowed(typeof(Torleren.Vellelia.General.Server.Product))]
	[ParentAllowed(typeof(ProductGroup))]
	[ParentAllowed(typeof(Library))]
	[NoChildrenAllowed]
	public class Document : General.Server.Document
	{
		#region Constructors ...

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="itemDataRow">The item data row.</param>
		protected Document(Framework.Project project, Data.ItemRow itemDataRow)
			: base(project, itemDataRow)
		{ }

		#endregion

		/// <summary>
		/// Gets the icon bytes.
		/// </summary>
		public override byte[] IconBytes { get { return iconBytes; } }

        /// <summary>
        /// Module browsable is used in Modules hierarchy 
        /// </summary>
        /// <returns>Boolean</returns>
        public bool ModuleBrowsable()
        {
            // Always false, so this item is never browsable in the Modules hierarchy, whatever
            // module is shown.
            return false;
        }

        /// <summary>
        /// Determines whether this instance is displayable for the module.
        /// </summary>
        /// <param name="moduleDescriptor">The module descriptor.</param>
        /// <returns>
        /// [True] if this instance is displayable for the module; [False] otherwise.
        /// </returns>
        public override bool DisplayableForModule(ModuleDescriptor moduleDescriptor)
        {
            // A null descriptor throws rather than being treated as not displayable.
            if (moduleDescriptor == null)
            {
                throw new ArgumentNullException("moduleDescriptor");
            }
            // Displayable only when the module's reporting point type is KnowledgeReportingPoint,
            // so documents appear in the knowledge module alone.
            return moduleDescriptor.IsModuleReportingPointType(typeof(Torleren.Vellelia.Knowledge.Server.KnowledgeReportingPoint));
        }

		#region Private Data Members ...

		/// <summary>
		/// Loaded once per type and shared by every instance; IconBytes returns this same array,
		/// not a copy.
		/// </summary>
		private static readonly byte[] iconBytes =
			Torleren.Common.Globalization.AssemblyResources.GetIconBytes("Document.ico");

		#endregion
	}
}
