/*
 * Builds the list of client views offered for a navigator item in the Planning module. Planning
 * views are added first, then machine recipe views, then the views added by the Recipe module's
 * own provider, then document views, all appended to the one list the caller supplies. The
 * candidates are the selected item, its direct children and, for machine recipes, the children of
 * any child planning reporting point. A candidate is kept only if it has the right type, is
 * running and the user may view it.
 */
using System.Collections.Generic;
using Torleren.Common.Globalization;
using Torleren.Vellelia.General;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Planning.Recipe.Server;

namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// ViewDescriptorProvider for the Planning module
	/// </summary>
	public class ViewDescriptorProvider : Torleren.Vellelia.General.Server.ViewDescriptorProvider
	{
		// Construction

		public ViewDescriptorProvider(ModuleDescriptor module) : base(module)
		{
		}

		// Methods

		/// <summary>
		/// Fills the view descriptors for the module with the Planning and Recipe specific items
		/// </summary>
		public override void FillViewDescriptors(string navigatorTree, string navigatorField, Item item, List<ViewDescriptor> descriptors)
		{
			// The order of these calls sets the order of views in the shared list, so planning
			// views always come before machine recipe and recipe views.
			fillPlanningViews(item, descriptors);
			fillMachineViews(descriptors, item);

			// A new Recipe provider is built on the same module for each call and appends to the
			// same list.
			Recipe.Server.ViewDescriptorProvider recipeProvider = new Recipe.Server.ViewDescriptorProvider(Module);
			recipeProvider.FillViewDescriptors(navigatorTree, navigatorField, item, descriptors);

			AddDocumentViewDescriptors(item, descriptors);
		}

		void fillMachineViews(List<ViewDescriptor> descriptors, Item item)
		{
			RecipeQueryEngine queryEngine = new RecipeQueryEngine(Module);
			List<ViewDescriptor> viewDescriptors = new List<ViewDescriptor>();

			// The item itself may be a machine recipe; below it, machine recipes are found only
			// inside PlanningReportingPoint children, and only one level down.
			if (isMachineRecipe(item))
			{
				viewDescriptors.Add(buildMachineViewDescriptor(item, queryEngine));
			}

			foreach (Item machineItem in item.Items)
			{
				if (machineItem is PlanningReportingPoint)
				{
					foreach (Item child in machineItem.Items)
					{
						if (isMachineRecipe(child))
						{
							viewDescriptors.Add(buildMachineViewDescriptor(child, queryEngine));
						}
					}
				}
			}

			descriptors.AddRange(viewDescriptors);
		}

		void fillPlanningViews(Item item, List<ViewDescriptor> descriptors)
		{
			// One PlanningQueryEngine serves the item and all of its children.
			QueryEngine queryEngine = new PlanningQueryEngine(Module);
			checkAndBuildPlanningView(item, queryEngine, descriptors);

			List<ViewDescriptor> viewDescriptors = new List<ViewDescriptor>();

			foreach (Item planningItem in item.Items)
			{
				checkAndBuildPlanningView(planningItem, queryEngine, viewDescriptors);
			}

			// When exactly one child planning view is found, it is renamed with a fixed resource
			// string. With two or more children, each view keeps its item name so the views can be
			// told apart. The item's own view goes straight into descriptors and is never renamed.
			if (viewDescriptors.Count == 1)
			{
				viewDescriptors[0].DisplayName = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.49");
			}

			descriptors.AddRange(viewDescriptors);
		}

		void checkAndBuildPlanningView(Item item, QueryEngine queryEngine, List<ViewDescriptor> descriptors)
		{
			if (isPlanning(item))
			{
				descriptors.Add(buildPlanningViewDescriptor(item, queryEngine));
			}
		}

		ReportingPointViewDescriptor buildMachineViewDescriptor(Item item, QueryEngine queryEngine)
		{
			ApplicationsItem applicationsItem = item as ApplicationsItem;
			FieldDescriptorCollection fds = queryEngine.GetFieldDescriptors(item);
			FilterDescriptorCollection filters = queryEngine.GetFilterDescriptors(item);
			// The name is formatted from the parent's display name and the item's display name,
			// falling back to its Name. The direct cast requires the parent to be a
			// ReportingPoint.
			string viewDisplayName = AssemblyResources.GetString(
				"Torleren.Vellelia.Planning.Server.MultiLangString.50",
				((ReportingPoint) item.Parent).DisplayName, applicationsItem != null ? applicationsItem.DisplayName : item.Name);

			ViewDescriptor viewDescriptor = new ViewDescriptor(Module, "Planning.MachineRecipeView", viewDisplayName,
				"Torleren.Vellelia.Planning.Client.RecipeView", item.DisplayOrderPersistenceValue)
			                                	{
													QueryEngine = typeof(MachineRecipeQueryEngine).FullName,
													DisplayActivator = true,
													FieldDescriptors = fds,
													FilterDescriptors = filters,
			                                	};

			ReportingPointViewDescriptor reportingPointViewDescriptor = new ReportingPointViewDescriptor(
				item.FullName, viewDescriptor);
			return reportingPointViewDescriptor;
		}

		ReportingPointViewDescriptor buildPlanningViewDescriptor(Item item, QueryEngine queryEngine)
		{
			ApplicationsItem applicationsItem = item as ApplicationsItem;
			FieldDescriptorCollection fds = queryEngine.GetFieldDescriptors(item);
			FilterDescriptorCollection filters = queryEngine.GetFilterDescriptors(item);

			ViewDescriptor viewDescriptor = new ViewDescriptor(Module, "Planning.StandardView", applicationsItem != null ?
				applicationsItem.DisplayName : item.Name, "Torleren.Vellelia.Planning.Client.StandardView", item.DisplayOrderPersistenceValue)
			                                	{
			                                		DisplayActivator = true,
													FieldDescriptors = fds,
													FilterDescriptors =	filters,
													QueryEngine = typeof(PlanningQueryEngine).FullName
			                                	};

			ReportingPointViewDescriptor reportingPointViewDescriptor = new ReportingPointViewDescriptor(item.FullName, viewDescriptor);
			// Only applications items carry an equipment id; any other planning reporting point
			// leaves it unset.
			if (item is ApplicationsItem)
			{
				reportingPointViewDescriptor.EquipmentId = ((ApplicationsItem) item).EquipmentId;
			}
			return reportingPointViewDescriptor;
		}

		static bool isPlanning(Item item)
		{
			// The type test comes first and short-circuits, so the running check and the
			// authorization check run only for planning reporting points.
			return item is PlanningReportingPoint && ApplicationsItem.IsItemRunning(item) && item.Authorize("View Item");
		}

		static bool isMachineRecipe(Item item)
		{
			return item is MachineRecipe && ApplicationsItem.IsItemRunning(item) && item.Authorize("View Item");
		}
	}
}
