using System;

namespace Torleren.Vellelia.Plant2Business.Activities
{
	/// <summary>
	/// The input and output types of an activity.
	/// </summary>
	public enum IOType
	{
		/// <summary>
		/// Input or output will be a <see cref="System.Data.DataSet"/> type.
		/// </summary>
		DataSet,

		/// <summary>
		/// Input or output will be a <see cref="System.Data.DataView"/> type.
		/// </summary>
		DataView,

		/// <summary>
		/// Input or output will be a <see cref="System.Data.DataRow"/> type.
		/// </summary>
		DataRow,

		/// <summary>
		/// Input or output will be a <see cref="System.Data.DataRowView"/>  type.
		/// </summary>
		DataRowView,

		/// <summary>
		/// Input or output will be a <see cref="System.Xml.XmlDocument"/> type.
		/// </summary>
		XmlDocument,

		/// <summary>
		/// Input or output will be a <see cref="String"/> type.
		/// </summary>
		String
	}
}
