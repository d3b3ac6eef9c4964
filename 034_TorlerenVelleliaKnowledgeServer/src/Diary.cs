namespace Torleren.Vellelia.Knowledge.Server
{
	using Torleren.Vellelia.Framework;
	using Torleren.Vellelia.General.Common;
	using Torleren.Vellelia.General.Server;

	/// <summary>
	/// Represents a document.
	/// </summary>
	[ItemDisplay("Diary", @"Knowledge Items", @"Resources.Icons.Diary.ico")]
	[ParentAllowed(typeof(Diary))]
	[ParentDenied(typeof(Diary))]
	[NoChildrenAllowed]
	public class Diary : Document
	{
		#region Constructors ...

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="itemDataRow">The item data row.</param>
		protected Diary(Framework.Project project, Data.ItemRow itemDataRow)
			: base(project, itemDataRow)
		{ }

		#endregion

		/// <summary>
		/// Gets the icon bytes.
		/// </summary>
		public override byte[] IconBytes { get { return iconBytes; } }

		#region Private Data Members ...

		/// <summary>
		/// Separate from the base Document icon so diaries show their own icon; shared across all
		/// diaries.
		/// </summary>
		private static readonly byte[] iconBytes =
			Torleren.Common.Globalization.AssemblyResources.GetIconBytes("Diary.ico");

		#endregion
	}
}
