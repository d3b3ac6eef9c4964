using System;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// The definition of a reporting point's field.
	/// </summary>
	public interface IFieldDefinition
	{
		string Name { get; }
		Type DataType { get; set; }
		TableType TableType { get; set; }
		StringType StringType { get; set; }
	}
}
