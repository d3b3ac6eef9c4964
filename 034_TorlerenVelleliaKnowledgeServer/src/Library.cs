using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Server;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Knowledge.Server
{
	/// <summary>
	/// Reference container for documents.
	/// </summary>
	[ParentAllowed(typeof (Library))]
	[ParentDenied(typeof (Library))]
  [NoItemDisplay]
	[ChildAllowed(typeof (Document))]
	public class Library : ApplicationsItem
	{
		/// <summary>
		/// Loaded once in the static constructor and shared by every Library instance.
		/// </summary>
		private static readonly byte[] iconBytes;

		static Library()
		{
			iconBytes = AssemblyResources.GetIconBytes("Library.ico");
			InitializePropertyMaskSets();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Library" /> class. 
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="itemDataRow">The item data row.</param>
		protected Library(Project project, ItemRow itemDataRow)
			: base(project, itemDataRow)
		{
		}

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether the library can be deleted.
		/// </summary>
		public override bool CanDelete
		{
			// A library can never be deleted, moved or renamed, so its place in the tree stays
			// fixed.
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the library can be moved.
		/// </summary>
		public override bool CanMove
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the library can be renamed.
		/// </summary>
		public override bool CanRename
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the icon bytes.
		/// </summary>
		public override byte[] IconBytes
		{
			get { return iconBytes; }
		}

		#endregion

		#region Public Methods

		#region AddDocument

		/// <summary>
		/// Add a new document.
		/// </summary>
		[MenuCommand("Add Document")]
		public void AddDocument()
		{
			AddNew<Document>();
		}

		/// <summary>
		/// Add a new diary.
		/// </summary>
    public void AddDiary()
    {
      // A library holds at most one diary; if a diary is already present, this call does nothing.
      ChildItemsCollection diaries = GetItemsByType(typeof(Diary));
      if (diaries.Count == 0)
      {
        // Create the diary
        this.AddNew<Diary>(Items.GetNewName("Diary"), ChangeContext.System);
      }
    }

		#endregion

		#endregion

		internal static void InitializePropertyMaskSets()
		{
		}
	}
}
