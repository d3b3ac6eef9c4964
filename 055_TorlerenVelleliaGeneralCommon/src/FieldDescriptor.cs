using System;
using System.Collections.Generic;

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

		public string Name { get; private set; }
		public Type DataType { get; private set; }
		public string DisplayName { get; set; }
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
		public void Add(FieldDescriptor descriptor)
		{
			this[descriptor.Name] = descriptor;
		}
	}
}
