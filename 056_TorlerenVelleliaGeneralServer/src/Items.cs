using System;
using System.ComponentModel;
using System.Linq;
using Torleren.Vellelia.General.Common;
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

		[ConfigProperty]
		public string PropertyMaskSets { get { return (string)ConfigProperties["PropertyMaskSets"]; } set { ConfigProperties["PropertyMaskSets"] = value; } }

		[ConfigProperty, DefaultValue(0)]
		public int DisplayOrderGroup { get { return (int)ConfigProperties["DisplayOrderGroup"]; } set { ConfigProperties["DisplayOrderGroup"] = value; } }

		[ConfigProperty, DefaultValue(0)]
		public int DisplayOrderIndex { get { return (int)ConfigProperties["DisplayOrderIndex"]; } set { ConfigProperties["DisplayOrderIndex"] = value; } }

		/// <summary>
		/// Gets or sets the id of the plant equipment the item stands for.
		/// </summary>
		[ConfigProperty]
		public string EquipmentId { get { return (string)ConfigProperties["EquipmentId"]; } set { ConfigProperties["EquipmentId"] = value; } }

		/// <summary>
		/// Gets the name of the item's module, such as "Planning".
		/// </summary>
		public string ModuleName()
		{
			return ModuleDescriptor.GetModuleDescriptor(GetType()).Name;
		}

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

		/// <summary>
		/// Gets the configuration values clients are sent.
		/// </summary>
		public ConfigurationDescriptor GetConfigurationDescriptor()
		{
			ConfigurationDescriptor descriptor = new ConfigurationDescriptor();
			FillConfigurationDescriptor(descriptor);
			return descriptor;
		}

		protected virtual void FillConfigurationDescriptor(ConfigurationDescriptor configurationDescriptor)
		{
		}
	}

	/// <summary>
	/// Links the reporting points of a folder: their records join on the fields.
	/// </summary>
	[ItemDisplay("Module Links", "Items", "Resources.Icons.ModuleLinks.ico")]
	public class ModuleLinks : ApplicationsItem
	{
		protected ModuleLinks(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		[ConfigProperty]
		public ReportingPoint[] ReportingPoints
		{
			get { return (ReportingPoint[])ConfigProperties["ReportingPoints"] ?? new ReportingPoint[0]; }
			set { ConfigProperties["ReportingPoints"] = value; }
		}

		[ConfigProperty]
		public string[] Fields
		{
			get { return (string[])ConfigProperties["Fields"] ?? new string[0]; }
			set { ConfigProperties["Fields"] = value; }
		}
	}

	/// <summary>
	/// A product of the plant.
	/// </summary>
	[ItemDisplay("Product", "Items", "Resources.Icons.Product.ico")]
	public class Product : ApplicationsItem
	{
		protected Product(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets or sets the product's id in the business systems.
		/// </summary>
		[ConfigProperty]
		public string ProductId { get { return (string)ConfigProperties["ProductId"]; } set { ConfigProperties["ProductId"] = value; } }

		public static AllItemsByTypeCollection GetAll(Project project)
		{
			return project.GetItemsByType(typeof(Product));
		}

		/// <summary>
		/// Gets the product of the id, or null.
		/// </summary>
		public static Product FindProduct(Project project, string productId)
		{
			return GetAll(project).Cast<Product>().FirstOrDefault(p => p.ProductId == productId);
		}

		/// <summary>
		/// Gets the running product of the full name, or null.
		/// </summary>
		public static Product FindRunningProduct(Project project, string fullName)
		{
			Product product = project[fullName] as Product;
			return product != null && product.IsRunning ? product : null;
		}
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
		[DefaultValue(false)]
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
