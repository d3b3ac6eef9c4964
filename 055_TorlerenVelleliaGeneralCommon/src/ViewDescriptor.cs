using System;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// A view that a module offers a client: its name, display name, the client view type that
	/// shows it, and what the client needs to query its data.
	/// </summary>
	[Serializable]
	public class ViewDescriptor
	{
		[NonSerialized]
		readonly ModuleDescriptor module;

		public ViewDescriptor(ModuleDescriptor module, string name, StringSet displayName, string viewType, int displayOrder)
		{
			this.module = module;
			ModuleName = module == null ? null : module.Name;
			Name = name;
			DisplayName = displayName;
			ViewType = viewType;
			DisplayOrder = displayOrder;
		}

		public ModuleDescriptor Module { get { return module; } }
		public string ModuleName { get; private set; }
		public string Name { get; private set; }
		public StringSet DisplayName { get; set; }
		public string ViewType { get; private set; }
		public int DisplayOrder { get; private set; }
		public bool DisplayActivator { get; set; }
		public string QueryEngine { get; set; }
		public FieldDescriptorCollection FieldDescriptors { get; set; }
		public FilterDescriptorCollection FilterDescriptors { get; set; }
	}
}
