using System;
using System.Collections.Generic;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// One record of a reporting point: a value per field, created on first use.
	/// </summary>
	[Serializable]
	public class VelleliaRecord
	{
		readonly Dictionary<string, VelleliaRecordField> fields = new Dictionary<string, VelleliaRecordField>();

		public VelleliaRecordField this[string fieldName]
		{
			get
			{
				VelleliaRecordField field;
				if (!fields.TryGetValue(fieldName, out field))
				{
					field = new VelleliaRecordField();
					fields.Add(fieldName, field);
				}
				return field;
			}
		}

		public IEnumerable<string> FieldNames { get { return fields.Keys; } }
	}

	/// <summary>
	/// A field of a record: its actual value.
	/// </summary>
	[Serializable]
	public class VelleliaRecordField
	{
		readonly VelleliaRecordValue actual = new VelleliaRecordValue();

		public VelleliaRecordValue Actual { get { return actual; } }
	}

	/// <summary>
	/// A value of a record's field.
	/// </summary>
	[Serializable]
	public class VelleliaRecordValue
	{
		public object RawValue { get; set; }
	}
}
