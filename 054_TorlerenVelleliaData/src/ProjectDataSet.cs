using System;
using System.Data;
using System.Runtime.Serialization;

namespace Torleren.Vellelia.Data
{
	/// <summary>
	/// Holds the persisted data of a project; the server that owns the project defines its tables.
	/// </summary>
	[Serializable]
	public class ProjectDataSet : DataSet
	{
		public ProjectDataSet() : base("ProjectDataSet")
		{
		}

		protected ProjectDataSet(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
