using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Data;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.Helper;
using Torleren.Vellelia.General.Server.RecordStates;

namespace Torleren.Vellelia.Planning.Recipe.Server
{
	/// <summary>
	/// Tells the limits of the values a download maps to its sources.
	/// </summary>
	public interface IFieldMapInformer
	{
		object GetMinimum(string source);
		object GetMaximum(string source);
	}

	/// <summary>
	/// The recipe module's configuration item.
	/// </summary>
	[NoItemDisplay]
	public class RecipeConfiguration : ModuleConfiguration
	{
		const string defaultName = "Recipe";

		protected RecipeConfiguration(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		public static RecipeConfiguration GetStandardItem(Project project)
		{
			return (RecipeConfiguration)GetModuleConfiguration(project, typeof(RecipeConfiguration), defaultName);
		}
	}

	/// <summary>
	/// The layout of recipes: groups of parameters, and the units a recipe's quantity is in. A
	/// schema under another schema also has that schema's groups.
	/// </summary>
	[ItemDisplay("Recipe Schema", "Items", "Resources.Icons.RecipeSchema.ico")]
	[ChildAllowed(typeof(RecipeParameterGroup))]
	public class RecipeSchema : ApplicationsItem
	{
		protected RecipeSchema(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		[ConfigProperty]
		public string ScalingUnits { get { return (string)ConfigProperties["ScalingUnits"]; } set { ConfigProperties["ScalingUnits"] = value; } }

		/// <summary>
		/// Gets the schema of the full name, or null.
		/// </summary>
		public static RecipeSchema GetRecipeSchema(Project project, string name)
		{
			return string.IsNullOrEmpty(name) ? null : project[name] as RecipeSchema;
		}

		/// <summary>
		/// Gets the groups in display order; with <c>inherited</c> also those of the enclosing
		/// schemas first.
		/// </summary>
		public RecipeParameterGroup[] GetParameterGroups(bool inherited)
		{
			List<RecipeParameterGroup> groups = new List<RecipeParameterGroup>();
			RecipeSchema parent = Parent as RecipeSchema;
			if (inherited && parent != null)
			{
				groups.AddRange(parent.GetParameterGroups(true));
			}
			groups.AddRange(ItemSorter.Sort(GetItemsByType(typeof(RecipeParameterGroup))).Cast<RecipeParameterGroup>());
			return groups.ToArray();
		}

		public string[] GetParameterGroupNames(bool inherited)
		{
			return GetParameterGroups(inherited).Select(group => group.Name).ToArray();
		}

		public RecipeParameter[] GetParameters(bool inherited)
		{
			return GetParameterGroups(inherited).SelectMany(group => group.GetParameters()).ToArray();
		}

		/// <summary>
		/// Gets the parameter names ("Group.Parameter").
		/// </summary>
		public string[] GetParameterNames(bool inherited)
		{
			return GetParameters(inherited).Select(parameter => parameter.ParameterName).ToArray();
		}

		/// <summary>
		/// Gets the parameter of the name ("Group.Parameter"), or null.
		/// </summary>
		public RecipeParameter GetRecipeParameter(string parameterName)
		{
			return GetParameters(true).FirstOrDefault(parameter => parameter.ParameterName == parameterName);
		}

		/// <summary>
		/// Gets the item's recipe of this schema, or null.
		/// </summary>
		public RecipeItem GetRecipeForItem(Item item)
		{
			return item.Items.Cast<Item>().OfType<RecipeItem>().FirstOrDefault(recipe => recipe.RecipeSchema == FullName);
		}
	}

	/// <summary>
	/// A group of recipe parameters.
	/// </summary>
	[ItemDisplay("Parameter Group", "Items", "Resources.Icons.RecipeParameterGroup.ico")]
	[ChildAllowed(typeof(RecipeParameter))]
	public class RecipeParameterGroup : ApplicationsItem
	{
		protected RecipeParameterGroup(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		public RecipeParameter[] GetParameters()
		{
			return ItemSorter.Sort(GetItemsByType(typeof(RecipeParameter))).Cast<RecipeParameter>().ToArray();
		}

		public string[] GetParameterFullNames()
		{
			return GetParameters().Select(parameter => parameter.FullName).ToArray();
		}
	}

	/// <summary>
	/// A parameter of a recipe: its type and units, whether its value scales with the quantity
	/// made, and the product it stands for when that product has a recipe of its own.
	/// </summary>
	[ItemDisplay("Parameter", "Items", "Resources.Icons.RecipeParameter.ico")]
	[NoChildrenAllowed]
	public class RecipeParameter : ApplicationsItem
	{
		protected RecipeParameter(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets the parameter's name in recipes: "Group.Parameter".
		/// </summary>
		public string ParameterName { get { return Parent.Name + "." + Name; } }

		[ConfigProperty, DefaultValue(TypeCode.Double)]
		public TypeCode DataType { get { return (TypeCode)ConfigProperties["DataType"]; } set { ConfigProperties["DataType"] = value; } }

		[ConfigProperty]
		public StringSet Units { get { return (StringSet)ConfigProperties["Units"] ?? (StringSet)string.Empty; } set { ConfigProperties["Units"] = value; } }

		[ConfigProperty, DefaultValue(false)]
		public bool Scalable { get { return (bool)ConfigProperties["Scalable"]; } set { ConfigProperties["Scalable"] = value; } }

		[ConfigProperty]
		public Item NestedProduct { get { return (Item)ConfigProperties["NestedProduct"]; } set { ConfigProperties["NestedProduct"] = value; } }

		/// <summary>
		/// Scales a value of a recipe for a quantity to the requested quantity.
		/// </summary>
		public object GetScaledValue(double recipeQuantity, double requestedQuantity, object value)
		{
			double scaled = Convert.ToDouble(value, CultureInfo.InvariantCulture) * requestedQuantity / recipeQuantity;
			return DataType == TypeCode.Double || DataType == TypeCode.Single ? scaled
				: Convert.ChangeType(Math.Round(scaled), DataType, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A recipe of a schema: its versions, the newest one active.
	/// </summary>
	public abstract class RecipeItem : ApplicationsItem
	{
		readonly DataTable versions = new DataTable(TableName.Data);

		protected RecipeItem(Project project, ItemRow itemDataRow) : base(project, itemDataRow)
		{
			versions.Columns.Add("Version", typeof(int));
			versions.Columns.Add("Quantity", typeof(double));
			versions.Columns.Add("Comment", typeof(string));
		}

		/// <summary>
		/// Gets or sets the full name of the recipe's schema.
		/// </summary>
		[ConfigProperty, DefaultValue("")]
		[ItemSelector(typeof(RecipeSchema))]
		public string RecipeSchema { get { return (string)ConfigProperties["RecipeSchema"]; } set { ConfigProperties["RecipeSchema"] = value ?? string.Empty; } }

		public RecipeSchema GetRecipeSchema()
		{
			return Server.RecipeSchema.GetRecipeSchema(Project, RecipeSchema);
		}

		/// <summary>
		/// Stores a new version of the recipe, for the quantity, and makes it the active one.
		/// </summary>
		public int SetActiveRecipe(double quantity, string comment, IDictionary parameterValues)
		{
			lock (versions)
			{
				DataRow row = versions.NewRow();
				row["Version"] = versions.Rows.Count + 1;
				row["Quantity"] = quantity;
				row["Comment"] = (object)comment ?? DBNull.Value;
				foreach (DictionaryEntry entry in parameterValues)
				{
					string name = (string)entry.Key;
					if (!versions.Columns.Contains(name))
					{
						versions.Columns.Add(name, typeof(object));
					}
					row[name] = entry.Value ?? DBNull.Value;
				}
				versions.Rows.Add(row);
				return (int)row["Version"];
			}
		}

		/// <summary>
		/// Gets the active version in a "Data" table: one row, or none; with
		/// <c>includeParameters</c> the parameter values too.
		/// </summary>
		public DataSet GetActiveSample(bool includeParameters)
		{
			DataSet dataSet = new DataSet();
			lock (versions)
			{
				DataTable table = includeParameters ? versions.Clone() : new DataView(versions).ToTable(TableName.Data, false, "Version", "Quantity", "Comment").Clone();
				if (versions.Rows.Count > 0)
				{
					DataRow active = versions.Rows[versions.Rows.Count - 1];
					table.Rows.Add(table.Columns.Cast<DataColumn>().Select(column => active[column.ColumnName]).ToArray());
				}
				dataSet.Tables.Add(table);
			}
			return dataSet;
		}

		/// <summary>
		/// Puts the active recipe's values for the download, scaled to the record's required
		/// quantity, into the message for the user to confirm; returns the message type.
		/// </summary>
		public MessageType AddActiveRecipeForDownload(DataContext context, ref MessageDataDescriptor messageData, IFieldMapInformer informer)
		{
			RecipeSchema schema = GetRecipeSchema();
			DataTable active = GetActiveSample(true).Tables[0];
			if (schema == null || active.Rows.Count == 0)
			{
				messageData.Merge(AssemblyResources.GetString("RecipeItem.NoActiveRecipe.Message", FullName), MessageType.Warning);
				return messageData.MessageType;
			}
			DataRow recipe = active.Rows[0];
			object required = context.GetValue("RequiredQuantity", typeof(double));
			foreach (RecipeParameter parameter in schema.GetParameters(true))
			{
				object value = active.Columns.Contains(parameter.ParameterName) ? recipe[parameter.ParameterName] : DBNull.Value;
				if (value == DBNull.Value)
				{
					messageData.Merge(AssemblyResources.GetString("RecipeItem.MissingValue.Message", parameter.ParameterName), MessageType.Warning);
					continue;
				}
				if (parameter.Scalable && required != null)
				{
					value = parameter.GetScaledValue((double)recipe["Quantity"], (double)required, value);
				}
				messageData.Add(new FieldDescriptor(parameter.ParameterName, Type.GetType("System." + parameter.DataType)), value);
			}
			checkLimits(messageData, informer);
			messageData.Merge(AssemblyResources.GetString("RecipeItem.ConfirmDownload.Message", FullName, recipe["Version"]), MessageType.Information);
			messageData.InteractionRequired = true;
			return messageData.MessageType;
		}

		/// <summary>
		/// Checks the values the user confirmed against the download's limits.
		/// </summary>
		public void ValidateForDownload(DataContext context, ref MessageDataDescriptor messageData, IFieldMapInformer informer)
		{
			checkLimits(messageData, informer);
		}

		void checkLimits(MessageDataDescriptor messageData, IFieldMapInformer informer)
		{
			foreach (DictionaryEntry entry in messageData.FieldDescriptors)
			{
				string name = (string)entry.Key;
				string source = name.Substring(name.IndexOf('.') + 1);
				object value = messageData[name];
				object minimum = informer == null ? null : informer.GetMinimum(name) ?? informer.GetMinimum(source);
				object maximum = informer == null ? null : informer.GetMaximum(name) ?? informer.GetMaximum(source);
				if (value is IComparable && ((minimum != null && compare(value, minimum) < 0) || (maximum != null && compare(value, maximum) > 0)))
				{
					messageData.Merge(AssemblyResources.GetString("RecipeItem.OutOfRange.Message", name, value, minimum, maximum), MessageType.Caution);
				}
			}
		}

		static int compare(object value, object limit)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(limit, CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// A product's recipe.
	/// </summary>
	[ItemDisplay("Product Recipe", "Items", "Resources.Icons.ProductRecipe.ico")]
	[ParentAllowed(typeof(Product))]
	public class ProductRecipe : RecipeItem
	{
		protected ProductRecipe(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}

	/// <summary>
	/// A machine's recipe, under its planning point.
	/// </summary>
	[ItemDisplay("Machine Recipe", "Items", "Resources.Icons.MachineRecipe.ico")]
	public class MachineRecipe : RecipeItem
	{
		protected MachineRecipe(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}

	/// <summary>
	/// The recipe module's services for clients.
	/// </summary>
	public class RecipeServices : ServicesBase, Planning.Common.IRecipeService
	{
	}

	/// <summary>
	/// Answers recipe views: a recipe item's parameters, and its active version.
	/// </summary>
	public class RecipeQueryEngine : StandardQueryEngine
	{
		public RecipeQueryEngine(ModuleDescriptor module) : base(module) { }

		public override void FillFieldDescriptors(Item item, FieldDescriptorCollection descriptors)
		{
			RecipeItem recipe = item as RecipeItem;
			RecipeSchema schema = recipe == null ? null : recipe.GetRecipeSchema();
			if (schema != null)
			{
				foreach (RecipeParameter parameter in schema.GetParameters(true))
				{
					descriptors.Add(new FieldDescriptor(parameter.ParameterName, Type.GetType("System." + parameter.DataType)));
				}
			}
		}

		public override DataSet Query(Project project, ViewDescriptor viewDescriptor, FilterValues filterEntries, QueryFlags flags)
		{
			RecipeItem recipe = project[filterEntries[General.Common.Constants.FieldConstants.InvariantDisplayName.Location] ?? string.Empty] as RecipeItem;
			return recipe == null ? base.Query(project, viewDescriptor, filterEntries, flags) : recipe.GetActiveSample(true);
		}
	}

	/// <summary>
	/// Answers machine recipe views.
	/// </summary>
	public class MachineRecipeQueryEngine : RecipeQueryEngine
	{
		public MachineRecipeQueryEngine(ModuleDescriptor module) : base(module) { }
	}

	/// <summary>
	/// Gives the recipe views at an item: one of each running product recipe of its products.
	/// </summary>
	public class ViewDescriptorProvider : General.Server.ViewDescriptorProvider
	{
		public ViewDescriptorProvider(ModuleDescriptor module) : base(module) { }

		public override void FillViewDescriptors(string navigatorTree, string navigatorField, Item item, List<ViewDescriptor> descriptors)
		{
			RecipeQueryEngine queryEngine = new RecipeQueryEngine(Module);
			foreach (Item product in ItemSorter.Sort(item.Items))
			{
				foreach (Item child in ItemSorter.Sort(product.Items))
				{
					ProductRecipe recipe = child as ProductRecipe;
					if (product is Product && recipe != null && recipe.IsRunning && recipe.Authorize("View Item"))
					{
						ViewDescriptor view = new ViewDescriptor(Module, "Recipe.StandardView", product.DisplayName,
							"Torleren.Vellelia.Planning.Client.RecipeView", recipe.DisplayOrderPersistenceValue)
						{
							DisplayActivator = true,
							QueryEngine = typeof(RecipeQueryEngine).FullName,
							FieldDescriptors = queryEngine.GetFieldDescriptors(recipe),
							FilterDescriptors = queryEngine.GetFilterDescriptors(recipe)
						};
						descriptors.Add(new ReportingPointViewDescriptor(recipe.FullName, view));
					}
				}
			}
		}
	}
}
