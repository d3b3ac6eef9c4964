using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Reflection;
using System.Collections;
using System.Data.Common;
using System.Collections.Generic;
using System.Xml.Serialization;

using Torleren.Common;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.General;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Data;
using Torleren.Vellelia.Server;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.Sessions;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Streams;
using Torleren.Vellelia.Runtime.Data.Processing;
using Torleren.Vellelia.Planning.Server.Helper;
using Torleren.Vellelia.Planning.Recipe.Server;

namespace Torleren.Vellelia.Planning.Server
{
	public class PlanningWebService : WebServiceBase
	{
		#region About method

		#region About method

		public override string About()
		{
			// increment performance counters.
			IncrementPerfCounters();

			StringWriter sout = new StringWriter(DisplayFormatInfo.InvariantDisplayFormat);
			XmlTextWriter xmlout = new XmlTextWriter(sout);
			xmlout.Formatting = Formatting.Indented;

			xmlout.WriteStartDocument();
			xmlout.WriteStartElement("about");
			xmlout.WriteAttributeString("xmlns", namespaceUri);
			xmlout.WriteStartElement("application");
			xmlout.WriteString("Vellelia");
			xmlout.WriteEndElement();
			xmlout.WriteStartElement("version");
			xmlout.WriteString(Convert.ToString(GetType().Assembly.GetName().Version, DisplayFormatInfo.InvariantDisplayFormat));
			xmlout.WriteEndElement();
			xmlout.WriteStartElement("modules");
			xmlout.WriteStartElement("module");
			xmlout.WriteString("Planning");
			xmlout.WriteEndElement();
			xmlout.WriteStartElement("copyright");
			xmlout.WriteString("Copyright © Torleren, 2002-2008");
			xmlout.WriteEndElement();
			xmlout.WriteStartElement("url");
			xmlout.WriteString("http://www.vendor.example");
			xmlout.WriteEndElement();
			xmlout.WriteStartElement("localTime");
			xmlout.WriteString(DateTime.Now.ToString("s", DisplayFormatInfo.InvariantDisplayFormat).Replace("T", " "));
			xmlout.WriteEndElement();
			xmlout.WriteStartElement("utcTime");
			xmlout.WriteString(DateTime.UtcNow.ToString("s", DisplayFormatInfo.InvariantDisplayFormat).Replace("T", " "));
			xmlout.WriteEndElement();
			xmlout.WriteEndElement();
			xmlout.WriteEndDocument();

			return Convert.ToString(sout, DisplayFormatInfo.InvariantDisplayFormat);
		}

		#endregion

		#endregion

		/// <summary>
		/// Throws ArgumentException when the product id is unknown, and the recursion throws when a
		/// product in the tree has no recipe or no active recipe record.
		/// </summary>
		public string GetNestedRecipe(string guid, string productId, string quantity)
		{
			// increment performance counters.
			IncrementPerfCounters();

			using (ILegacySession session = StartUserRequest(guid))
			{
				// Work out the legacy culture format to use for converting strings to double values
				DisplayFormatInfo displayFormatInfo = session.IsLegacyMode ? 
					session.LegacyDisplayFormat : DisplayFormatInfo.InvariantDisplayFormat;

				// Find the Product with the passed name
				Product product = Product.FindProduct(Project, productId);
				if (product == null)
				{
					throw new ArgumentException("No product exits for the id of " + productId, "productId");
				}
				    
				XmlDocument returnDoc = new XmlDocument();
				returnDoc.AppendChild(returnDoc.CreateXmlDeclaration("1.0", null, null));

				// If this product has nested recipes, then create the root element for the returned xml doc
				XmlElement rootElement = returnDoc.CreateElement("root");
				returnDoc.AppendChild(rootElement);
				
				// Recurse the product (children 1st)
				recurseNestedRecipe(product, Convert.ToDouble(quantity, displayFormatInfo), rootElement, new ArrayList(), displayFormatInfo);

				// The document always holds one root element with exactly one top-level product;
				// nested products appear under the parameter that references them.
				return returnDoc.InnerXml;
			}
		}

		/// <summary>
		/// Recursive method to check if the produce recipe has nested recipes.  
		/// Ignoring the nested recipes connected to for loops
		/// </summary>
		private void recurseNestedRecipe(Product product, double requestedQuantity, XmlNode parent, ArrayList parentProductList, IFormatProvider formatProvider)
		{
			// Add this Product to the parentProductList so child nests can check for circular references
			// Add this regardless of whether it has a nested Product
			parentProductList.Add(product.FullName);

			// Create an element in the document and add it to the parent
			XmlElement productElement = parent.OwnerDocument.CreateElement("product");
			parent.AppendChild(productElement);

			// Add the Product's attributes
			productElement.SetAttribute("name", product.Name);
			productElement.SetAttribute("id", product.ProductId);
			productElement.SetAttribute("requestedQuantity", requestedQuantity.ToString(formatProvider));

			// Check if the Product has a recipe
			ProductRecipe productRecipe=null;
			// Only the first ProductRecipe child is used; any further recipe items under the
			// product are ignored.
			foreach(Item item in product.Items)
			{
				productRecipe = item as ProductRecipe;
				if (productRecipe != null)
					break;
			}
			ArgumentCheck.IsFalse(productRecipe == null, "productId", "The product does not have a recipe");

			// Add the units to the recipe
			productElement.SetAttribute("units", productRecipe.GetRecipeSchema().ScalingUnits);

			// Get the latest active ProductRecipe record for this product
			DataSet ds = productRecipe.GetActiveSample(true);
			ArgumentCheck.IsFalse(ds.Tables[TableName.Data].Rows.Count == 0, 
				"productId", "The product does not have an active recipe");
			// Only the first row of the active sample is read; GetActiveSample(true) is relied on
			// to put the latest active record first.
			DataRow productRecipeRow = ds.Tables[TableName.Data].Rows[0];

			// Add the version
			productElement.SetAttribute("version", Convert.ToString(productRecipeRow["Version"], formatProvider));

			// Add the description if one exists
			if (productRecipeRow["Comment"] != DBNull.Value && productRecipeRow["Comment"] != null)
			{
				productElement.SetAttribute("comments", Convert.ToString(productRecipeRow["Comment"], formatProvider));
			}

			// Create an element for each Nested recipe
			RecipeParameter[] recipeParameters = productRecipe.GetRecipeSchema().GetParameters(true);
			
			foreach (RecipeParameter parameter in recipeParameters)
			{
				// Create an element for this element and add the parameter's attributes
				XmlElement parameterElement = parent.OwnerDocument.CreateElement("parameter");
				productElement.AppendChild(parameterElement);
				parameterElement.SetAttribute("name", parameter.ParameterName);
				parameterElement.SetAttribute("units", 
					parameter.Units[DisplayLanguageInfo.InvariantDisplayLanguage]);
				parameterElement.SetAttribute("isScalable", parameter.Scalable.ToString(formatProvider));

				// Calculate the Nested Quantity based on the scale factor
				object fe;
				// Scalable values are scaled from the recipe's base Quantity to the requested
				// quantity by the parameter itself, using the stored value for that parameter.
				if (parameter.Scalable)
				{
					double quantity = Convert.ToDouble(productRecipeRow["Quantity"], formatProvider);
					fe = parameter.GetScaledValue(quantity, requestedQuantity, productRecipeRow[parameter.ParameterName]);
					parameterElement.SetAttribute("value", Convert.ToString(fe, formatProvider));
				}
				else if ((parameter.DataType == TypeCode.Int32) || (parameter.DataType == TypeCode.Double))
				{
					// Numeric non-scalable parameters are normalised through double, so an Int32
					// value is written in double form.
					fe = Convert.ToDouble(productRecipeRow[parameter.ParameterName], formatProvider);
					parameterElement.SetAttribute("value", Convert.ToString(fe, formatProvider));
				}
				else
				{
					// For non-numeric, non-scalable parameters the nested quantity falls back to
					// the parent's requested quantity, while the written value stays the stored
					// text.
					fe = requestedQuantity;
					parameterElement.SetAttribute("value", Convert.ToString(productRecipeRow[parameter.ParameterName], formatProvider));
				}

				// If this parameter has a nested recipe then recurse
				Product childProduct = parameter.NestedProduct as Product;
				if (childProduct != null)
				{
					// If the child product is already in the parentProductList, then there is a circular reference
					if (parentProductList.Contains(childProduct.FullName))
					{
						string errorMessage = string.Format(formatProvider, 
							"Infinite Loop detected due to parameter '{0}' referencing product '{1}'", 
							parameter.ParameterName, product.ProductId);
						throw new InvalidOperationException(errorMessage);
					}

					// Uses the quantity of the nested value, not the total quantity of the 'parent' recipe.
					recurseNestedRecipe(childProduct, Convert.ToDouble(fe, formatProvider), 
						parameterElement, parentProductList, formatProvider);
				}
			}

			// Remove this Product from the parentProductList so other recipes that child nest to it, will not 
			// raise the infinite loop exception above
			parentProductList.Remove(product.FullName);
		}
	}
}
