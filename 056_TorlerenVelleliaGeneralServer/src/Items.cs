using System;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// The base of the application items of a project.
	/// </summary>
	public abstract class ApplicationsItem : Item
	{
		protected ApplicationsItem(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets whether the item runs.
		/// </summary>
		public static bool IsItemRunning(Item item)
		{
			return item != null && item.IsRunning;
		}
	}

	/// <summary>
	/// A folder of application items, where reporting points stand.
	/// </summary>
	[ItemDisplay("Folder", "Items", "Resources.Icons.Folder.ico")]
	public class ApplicationsFolder : ApplicationsItem
	{
		protected ApplicationsFolder(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}

	/// <summary>
	/// The project's top item that holds each module's configuration.
	/// </summary>
	[NoItemDisplay]
	public class SystemConfiguration : ApplicationsItem
	{
		/// <summary>
		/// The name of the item.
		/// </summary>
		public const string ItemName = "System Configuration";

		protected SystemConfiguration(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets the project's system configuration, creating it on first use.
		/// </summary>
		public static SystemConfiguration GetSystemConfiguration(Project project)
		{
			return (SystemConfiguration)project.Items[ItemName]
				?? project.AddNew<SystemConfiguration>(ItemName, ChangeContext.System);
		}
	}

	/// <summary>
	/// The configuration of a module: one item under the system configuration, with the
	/// module's standard fields.
	/// </summary>
	public abstract class ModuleConfiguration : ApplicationsItem
	{
		/// <summary>
		/// The name of the standard fields folder.
		/// </summary>
		public const string StandardFieldsName = "Standard Fields";

		protected ModuleConfiguration(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets the module's configuration item of the type and name, creating it on first use.
		/// </summary>
		public static ModuleConfiguration GetModuleConfiguration(Project project, Type type, string name)
		{
			SystemConfiguration systemConfiguration = SystemConfiguration.GetSystemConfiguration(project);
			Item item = systemConfiguration.Items[name];
			if (item == null)
			{
				item = systemConfiguration.AddNew(type, name, ChangeContext.System);
			}
			return (ModuleConfiguration)item;
		}

		/// <summary>
		/// Gets the folder of the module's standard fields.
		/// </summary>
		public FieldsFolder GetStandardFieldsFolder()
		{
			return Items[StandardFieldsName] as FieldsFolder;
		}

		protected override void OnCreated()
		{
			base.OnCreated();
			AddNew<FieldsFolder>(StandardFieldsName, ChangeContext.System);
		}
	}

	/// <summary>
	/// A product of the plant.
	/// </summary>
	[ItemDisplay("Product", "Items", "Resources.Icons.Product.ico")]
	public class Product : ApplicationsItem
	{
		protected Product(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}

	/// <summary>
	/// A group of products.
	/// </summary>
	[ItemDisplay("Product Group", "Items", "Resources.Icons.ProductGroup.ico")]
	public class ProductGroup : ApplicationsItem
	{
		protected ProductGroup(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}

	/// <summary>
	/// A document: a page at a URL that clients show.
	/// </summary>
	[ItemDisplay("Document", "Items", "Resources.Icons.Document.ico")]
	public class Document : ApplicationsItem
	{
		protected Document(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets or sets the document's URL.
		/// </summary>
		[ConfigProperty]
		public string URL
		{
			get { return (string)ConfigProperties["URL"]; }
			set { ConfigProperties["URL"] = value; }
		}

		/// <summary>
		/// Gets or sets whether the client appends its session id to the URL.
		/// </summary>
		[ConfigProperty]
		[System.ComponentModel.DefaultValue(false)]
		public bool AppendSessionId
		{
			get { return (bool)ConfigProperties["AppendSessionId"]; }
			set { ConfigProperties["AppendSessionId"] = value; }
		}

		/// <summary>
		/// Gets whether the document is shown for the module.
		/// </summary>
		public virtual bool DisplayableForModule(ModuleDescriptor moduleDescriptor)
		{
			return true;
		}
	}
}
