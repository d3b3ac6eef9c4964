using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Common.Globalization;
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Plant2Business.Activities.FileSystemActivities
{
	/// <summary>
	/// A Designer for the <see cref="CSVImportActivity"/>.
	/// </summary>
	public sealed class CSVImportDesigner : AdapterDesigner
	{
		/// <summary>
		/// The DataSet and table name properties both belong to the DataSet output, so both are
		/// shown only when the output type is DataSet.
		/// </summary>
		private Dictionary<string, IOType> nameToIOTypeMapping = new Dictionary<string, IOType>(2);

		/// <summary>
		/// Default constructor.
		/// </summary>
		public CSVImportDesigner()
		{
			// Set up the mappings for setting whether the correct inputs should show or not based on the type selected.
			setupNameToIOTypeMapping();
		}

		private void setupNameToIOTypeMapping()
		{
			nameToIOTypeMapping.Add(CSVImportActivity.OutputDataSetProperty.Name, IOType.DataSet);
			nameToIOTypeMapping.Add(CSVImportActivity.OutputTableNameProperty.Name, IOType.DataSet);
			nameToIOTypeMapping.Add(CSVImportActivity.OutputDataViewProperty.Name, IOType.DataView);
		}

		/// <summary>
		/// Removes unwanted properties from being displayed on the Windows Workflow designer.
		/// </summary>
		/// <param name="properties">The current list of properties being displayed.</param>
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);
			// Properties are changed only when the designer is attached to a CSVImportActivity;
			// otherwise the base filtering stands as it is.
			if (Activity != null && Activity is CSVImportActivity)
			{
				CSVImportActivity activity = Activity as CSVImportActivity;

				// We need to create a new collection here because we can't modify the collection we are iterating over.
				ArrayList propertiesToModify = new ArrayList(properties.Keys);

				foreach (object key in propertiesToModify)
				{
					object value = properties[key];
					PropertyDescriptor descriptor = value as PropertyDescriptor;
					if (nameToIOTypeMapping.ContainsKey(descriptor.Name))
					{
						//  If the selected mapping on the designer is the same as the property IOTYpe, then set whether the property is visible or not.
						bool visibility = activity.OutputType == nameToIOTypeMapping[descriptor.Name];
						// Output properties not matching the selected OutputType are hidden, not
						// removed, so they stay on the activity but drop out of the property grid.
						properties[key] = TypeDescriptor.CreateProperty(this.Activity.GetType(), descriptor, new BrowsableAttribute(visibility));
					}
					else if ((descriptor.Name == "AdapterFields") || (descriptor.Name == "AdapterGuid"))
					{
						// The adapter properties are regrouped under the output category taken
						// from the localized resources.
						properties[key] = TypeDescriptor.CreateProperty(this.Activity.GetType(), descriptor, new System.ComponentModel.CategoryAttribute(AssemblyResources.GetString("FileSystemActivities.CSVImportActivity.Output.Category")));
					}
				}
			}
		}

		/// <summary>
		/// Handles when a property has changed on the activity.
		/// </summary>
		/// <param name="e">The property that has changed.</param>
		protected override void OnActivityChanged(ActivityChangedEventArgs e)
		{
			base.OnActivityChanged(e);
			if (e.Member != null && e.Member.Name == CSVImportActivity.OutputTypeProperty.Name)
			{
				// The type has changed, so we need to refresh update the designer display so that the correct properties
				// are displayed.
				TypeDescriptor.Refresh(e.Activity);
			}
		}
	}
}
