using System.Collections.Generic;
using System.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server.Helper;
using Torleren.Vellelia.General.Server.ViewDescriptors;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// Whether views are asked for live data (running items only) or for definition data.
	/// </summary>
	public enum ViewDescriptorProviderMode
	{
		Live,
		DefinitionData
	}

	/// <summary>
	/// Where views are asked for: the item a client navigates to, and the mode.
	/// </summary>
	public class ViewDescriptorProviderContext
	{
		public ViewDescriptorProviderContext(Item location, ViewDescriptorProviderMode mode)
		{
			Location = location;
			Mode = mode;
		}

		public Item Location { get; private set; }
		public ViewDescriptorProviderMode Mode { get; private set; }
	}

	/// <summary>
	/// Gives the views a module offers at an item of the project: by default the standard view
	/// of each of the item's children that is a reporting point of the module.
	/// </summary>
	public abstract class ViewDescriptorProvider
	{
		protected ViewDescriptorProvider(ModuleDescriptor module)
		{
			Module = module;
		}

		public ModuleDescriptor Module { get; private set; }

		/// <summary>
		/// Gets the name of the module's standard view.
		/// </summary>
		public virtual string StandardViewName { get { return Module.Name + ".StandardView"; } }

		/// <summary>
		/// Gets the client view type that shows the standard view.
		/// </summary>
		public virtual string DataViewName { get { return null; } }

		/// <summary>
		/// Adds the views at the context's item.
		/// </summary>
		public virtual void FillViewDescriptors(ViewDescriptorProviderContext providerContext, List<ViewDescriptor> descriptors)
		{
			foreach (Item item in ItemSorter.Sort(providerContext.Location.Items))
			{
				if (IsValidPoint(item, providerContext.Mode))
				{
					ViewDescriptor view = new ViewDescriptor(Module, StandardViewName, item.DisplayName[CultureInfo.InvariantCulture],
						DataViewName, item.DisplayOrderPersistenceValue) { DisplayActivator = true };
					descriptors.Add(new ReportingPointViewDescriptor(item.FullName, view));
				}
			}
		}

		/// <summary>
		/// Adds the live views at the item a client navigates to through a tree and field.
		/// </summary>
		public virtual void FillViewDescriptors(string navigatorTree, string navigatorField, Item item, List<ViewDescriptor> descriptors)
		{
			FillViewDescriptors(new ViewDescriptorProviderContext(item, ViewDescriptorProviderMode.Live), descriptors);
		}

		/// <summary>
		/// Adds a view of each running document under the item that shows for the module.
		/// </summary>
		protected void AddDocumentViewDescriptors(Item item, List<ViewDescriptor> descriptors)
		{
			foreach (Item child in ItemSorter.Sort(item.Items))
			{
				Document document = child as Document;
				if (document != null && document.IsRunning && document.Authorize("View Item") && document.DisplayableForModule(Module))
				{
					descriptors.Add(new DocumentViewDescriptor(Module, document.FullName, document.DisplayName, document.URL,
						"Torleren.Vellelia." + Module.Name + ".Client.DocumentView", document.DisplayOrderPersistenceValue, document.AppendSessionId)
						{ DisplayActivator = true });
				}
			}
		}

		/// <summary>
		/// Gets whether the item is a reporting point of the module that has the standard view.
		/// </summary>
		protected virtual bool IsValidPoint(Item item, ViewDescriptorProviderMode viewDescriptorProviderMode)
		{
			return Module.IsModuleReportingPointType(item.GetType())
				&& (viewDescriptorProviderMode == ViewDescriptorProviderMode.DefinitionData || item.IsRunning)
				&& item.Authorize("View Item");
		}
	}

	/// <summary>
	/// A view of one reporting point.
	/// </summary>
	[System.Serializable]
	public class ReportingPointViewDescriptor : ViewDescriptor
	{
		public ReportingPointViewDescriptor(string reportingPointName, ViewDescriptor view)
			: base(view.Module, view.Name, view.DisplayName, view.ViewType, view.DisplayOrder)
		{
			ReportingPointName = reportingPointName;
			DisplayActivator = view.DisplayActivator;
			QueryEngine = view.QueryEngine;
			FieldDescriptors = view.FieldDescriptors;
		}

		public string ReportingPointName { get; private set; }
		public string EquipmentId { get; set; }
	}
}
