using System.Collections.Specialized;
using System.Data;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common.Helper;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.Helper;
using Torleren.Vellelia.Planning.Recipe.Server;

namespace Torleren.Vellelia.Planning.Server
{
	[ParentAllowed(typeof(ProductFieldDefinition))]
	[NoChildrenAllowed]
	[ParentDenied(typeof(ProductFieldDefinition))]
	[NoItemDisplay]
	public class ProductFieldDefinition : CaptureConditionFieldDefinition
	{
		/// <summary>
		/// Internal constructor for the Item class, this is used by the schema system
		/// to construct a strongly typed copy of the item.
		/// </summary>  
		protected ProductFieldDefinition(Project project, ItemRow itemDataRow) :
			base(project, itemDataRow)
		{
		}

		protected override DataSet GetAllowedValues()
		{
			// Return the Allowed Products for the Materials Call formula
			DataSet results = null;

			// Only fill this data set when running query on the client.
			if (ActionContext.IsClient)
			{
				results = new DataSet();
				results.Tables.Add(DataSetHelper.ConvertToDataTable(buildAllowedProducts()));
			}

			return results;
		}

		StringCollection buildAllowedProducts()
		{
			StringCollection allowedProducts = new StringCollection();

			// The leading empty entry lets the user pick no product.
			allowedProducts.Add(string.Empty);

			// Get the list of Products for this reporting point
			PlanningReportingPoint parentReportingPoint = findParent() as PlanningReportingPoint;
			var recipeSchema = parentReportingPoint != null ? parentReportingPoint.GetRecipeSchema() : null;
			Item[] products = ItemSorter.Sort(Product.GetAll(Project));

			foreach (Product product in products)
			{
				// Without a reporting point or a recipe schema every product is allowed; otherwise
				// only products that have a recipe in that schema.
				if (recipeSchema == null)
				{
					allowedProducts.Add(product.FullName);
				}
				else if (recipeSchema.GetRecipeForItem(product) != null)
				{
					allowedProducts.Add(product.FullName);
				}
			}

			return allowedProducts;
		}

		Torleren.Vellelia.General.Server.ReportingPoint findParent()
		{
			// Find the parent's reporting point
			Item parent = Parent;
			// Climbs to the nearest ReportingPoint; at the top of the tree it stops and returns
			// null when the root is not one. A null Parent throws.
			while (!(parent is ReportingPoint))
			{
				if (parent.Parent == null)
				{
					break;
				}
				parent = parent.Parent;
			}
			return parent as ReportingPoint;
		}
	}
}
