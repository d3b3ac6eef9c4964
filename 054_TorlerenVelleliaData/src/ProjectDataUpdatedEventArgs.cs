using System;

namespace Torleren.Vellelia.Data
{
	/// <summary>
	/// Represents the method that handles an update of project data.
	/// </summary>
	public delegate void ProjectDataUpdatedEventHandler(object sender, ProjectDataUpdatedEventArgs e);

	/// <summary>
	/// Provides the host that updated the project data and the rows it changed.
	/// </summary>
	[Serializable]
	public class ProjectDataUpdatedEventArgs : EventArgs
	{
		readonly Guid hostID;
		readonly RowChange[] rowChanges;

		public ProjectDataUpdatedEventArgs(Guid hostID, RowChange[] rowChanges)
		{
			if (rowChanges == null)
				throw new ArgumentNullException("rowChanges");

			this.hostID = hostID;
			this.rowChanges = rowChanges;
		}

		/// <summary>
		/// Gets the ID of the host that sent the update.
		/// </summary>
		public Guid HostID
		{
			get { return hostID; }
		}

		/// <summary>
		/// Gets the changed rows.
		/// </summary>
		public RowChange[] RowChanges
		{
			get { return rowChanges; }
		}
	}
}
