using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// One record of a reporting point: a value per field, created on first use.
	/// </summary>
	[Serializable]
	public class VelleliaRecord
	{
		readonly Dictionary<string, VelleliaField> fields = new Dictionary<string, VelleliaField>();

		public VelleliaRecord() { }

		internal VelleliaRecord(int setId, string objectId)
		{
			SetId = setId;
			ObjectId = objectId;
		}

		public int SetId { get; private set; }
		public string ObjectId { get; private set; }

		public VelleliaField this[string fieldName]
		{
			get
			{
				VelleliaField field;
				if (!fields.TryGetValue(fieldName, out field))
				{
					field = new VelleliaField(fieldName, true);
					fields.Add(fieldName, field);
				}
				return field;
			}
		}

		public IEnumerable<string> FieldNames { get { return fields.Keys; } }

		public VelleliaField[] GetFields()
		{
			return fields.Values.ToArray();
		}

		internal void Add(VelleliaField field)
		{
			fields[field.Name] = field;
		}
	}

	/// <summary>
	/// A field of a record: its actual value, and whether the record's object shows it.
	/// </summary>
	[Serializable]
	public class VelleliaField
	{
		readonly VelleliaValue actual;

		internal VelleliaField(string name, bool viewable)
		{
			Name = name;
			Viewable = viewable;
			actual = new VelleliaValue(new VelleliaValueDefinition(name));
		}

		public string Name { get; private set; }
		public bool Viewable { get; private set; }
		public VelleliaValue Actual { get { return actual; } }
		public VelleliaValue[] Values { get { return new[] { actual }; } }
	}

	/// <summary>
	/// A value of a record's field.
	/// </summary>
	[Serializable]
	public class VelleliaValue
	{
		internal VelleliaValue(VelleliaValueDefinition valueDefinition)
		{
			ValueDefinition = valueDefinition;
		}

		public VelleliaValueDefinition ValueDefinition { get; private set; }
		public object RawValue { get; set; }
	}

	/// <summary>
	/// Where a value of a field stands in a data set.
	/// </summary>
	[Serializable]
	public class VelleliaValueDefinition
	{
		internal VelleliaValueDefinition(string dataSetColumnName)
		{
			DataSetColumnName = dataSetColumnName;
		}

		public string DataSetColumnName { get; private set; }
	}

	/// <summary>
	/// Makes records of described fields; a field is viewable where the mask set lists it for
	/// the record's object.
	/// </summary>
	public class VelleliaRecordSet
	{
		readonly FieldDescriptorCollection fieldDescriptors;
		readonly NameValueCollection maskSet;

		public VelleliaRecordSet(FieldDescriptorCollection fieldDescriptors, NameValueCollection maskSet)
		{
			this.fieldDescriptors = fieldDescriptors;
			this.maskSet = maskSet;
		}

		public VelleliaRecord CreateSample(int setId, string objectId)
		{
			VelleliaRecord record = new VelleliaRecord(setId, objectId);
			string[] shown = maskSet.GetValues(objectId) ?? new string[0];
			foreach (FieldDescriptor descriptor in fieldDescriptors.Values)
			{
				record.Add(new VelleliaField(descriptor.Name, shown.Contains(descriptor.Name)));
			}
			return record;
		}
	}
}
