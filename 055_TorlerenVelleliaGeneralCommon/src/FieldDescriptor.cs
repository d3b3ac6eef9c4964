using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// What a client is told of a field: its name, type and display settings.
	/// </summary>
	[Serializable]
	public class FieldDescriptor
	{
		public FieldDescriptor(string name, Type dataType)
		{
			Name = name;
			DataType = dataType;
		}

		public string Name { get; set; }
		public Type DataType { get; private set; }
		public string DisplayName { get; set; }
		public StringSet DisplayNames { get; set; }
		public ValueType ValueType { get; set; }
		public string FieldValueName { get; set; }
		public FieldDescriptor TargetFieldDescriptor { get; set; }
		public bool CanShow { get; set; }
		public string DisplayFormat { get; set; }
		public string SummaryMethod { get; set; }
		public string Units { get; set; }
		public int DisplayOrder { get; set; }

		/// <summary>
		/// Gets the assembly-qualified name of the field's type.
		/// </summary>
		public string SystemDataType { get { return DataType == null ? null : DataType.AssemblyQualifiedName; } }
		public string FieldType { get; set; }
		public string FieldSubType { get; set; }
		public bool ShowInPreviewPane { get; set; }
		public TableType TableType { get; set; }
	}

	/// <summary>
	/// Field descriptors by name.
	/// </summary>
	[Serializable]
	public class FieldDescriptorCollection : Dictionary<string, FieldDescriptor>
	{
		public FieldDescriptorCollection() { }

		protected FieldDescriptorCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Gets the descriptor of the name, or null.
		/// </summary>
		public new FieldDescriptor this[string name]
		{
			get
			{
				FieldDescriptor descriptor;
				return TryGetValue(name, out descriptor) ? descriptor : null;
			}
		}

		public void Add(FieldDescriptor descriptor)
		{
			base[descriptor.Name] = descriptor;
		}

		public void AddRange(IEnumerable<FieldDescriptor> descriptors)
		{
			foreach (FieldDescriptor descriptor in descriptors)
			{
				Add(descriptor);
			}
		}

		public bool Contains(string name)
		{
			return ContainsKey(name);
		}

		/// <summary>
		/// Gets the descriptors in display order, then by name.
		/// </summary>
		public FieldDescriptor[] Sort()
		{
			return Values.OrderBy(d => d.DisplayOrder).ThenBy(d => d.Name, StringComparer.Ordinal).ToArray();
		}
	}

	/// <summary>
	/// Describes a filter a client may set on a view.
	/// </summary>
	[Serializable]
	public class FilterDescriptor
	{
		public FilterDescriptor(string name, Type dataType)
		{
			Name = name;
			DataType = dataType;
		}

		public string Name { get; private set; }
		public Type DataType { get; private set; }
	}

	/// <summary>
	/// Filter descriptors by name.
	/// </summary>
	[Serializable]
	public class FilterDescriptorCollection : Dictionary<string, FilterDescriptor>
	{
		public FilterDescriptorCollection() { }

		protected FilterDescriptorCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public void Add(FilterDescriptor descriptor)
		{
			this[descriptor.Name] = descriptor;
		}
	}

	/// <summary>
	/// Filter values by column name; a missing one is null.
	/// </summary>
	[Serializable]
	public class FilterValues
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public string this[string name]
		{
			get
			{
				string value;
				return values.TryGetValue(name, out value) ? value : null;
			}
			set { values[name] = value; }
		}

		public IEnumerable<string> Names { get { return values.Keys; } }
	}
}
