using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using System.Workflow.ComponentModel.Design;
using Torleren.Vellelia.Plant2Business.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities
{
	/// <summary>
	/// A Designer for the <see cref="FilterDataActivity"/>.
	/// </summary>
	public class FilterDataDesigner : AdapterDesigner
	{
		/// <summary>
		/// This stores the mapping of the input properties to their respective input types.
		/// </summary>
		private readonly Dictionary<string, IOType> nameToIOTypeMapping = new Dictionary<string, IOType>();

		/// <summary>
		/// Default constructor.
		/// </summary>
		public FilterDataDesigner()
		{
			setupNameToIOTypeMapping();
		}

		/// <summary>
		/// Removes unwanted properties from being displayed on the Windows Workflow designer.
		/// </summary>
		/// <param name="properties">The current list of properties being displayed.</param>
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);

			// There is no type check here, so this designer must only be attached to a
			// FilterDataActivity, or reading InputType below fails.
			FilterDataActivity activity = Activity as FilterDataActivity;

			// We need to create a new collection here because we can't modify the collection we are iterating over.
			ArrayList propertiesToModify = new ArrayList(properties.Keys);
			
			foreach (object key in propertiesToModify)
			{
				object value = properties[key];
				// The cast result is used without a null check, so every entry in the dictionary
				// is expected to be a PropertyDescriptor.
				PropertyDescriptor descriptor = value as PropertyDescriptor;
				// The mapping contains all the input properties, which all start with 'Input'.
				// It uses the nameToIOTypeMapping to work this out, so to add a new IOType output, you need to
				// map it to the property in this file, and the below functionality will work as it stands.
				if (nameToIOTypeMapping.ContainsKey(descriptor.Name) && descriptor.Name.Substring(0, 5) == "Input")
				{
					//  If the selected mapping on the designer is the same as the property IOTYpe, then set whether the property is visible or not.
					bool visibility = activity.InputType == nameToIOTypeMapping[descriptor.Name];
					properties[key] = TypeDescriptor.CreateProperty(this.Activity.GetType(), descriptor, new BrowsableAttribute(visibility));
				}
				else if ((descriptor.Name == AdapterActivity.AdapterGuidProperty.Name) || (descriptor.Name == "AdapterFields"))
				{
					// The adapter properties are recreated without any extra attribute, so they
					// keep their existing visibility and category.
					properties[key] = TypeDescriptor.CreateProperty(this.Activity.GetType(), descriptor);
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
			if (e.Member != null && e.Member.Name == FilterDataActivity.InputTypeProperty.Name)
			{
				// The type has changed, so we need to refresh update the designer display so that the correct properties
				// are displayed.
				TypeDescriptor.Refresh(e.Activity);
			}
		}

		/// <summary>
		/// This is where we set the NameToIOTypeMapping.
		/// </summary>
		private void setupNameToIOTypeMapping()
		{
			// The DataSet and table name inputs belong together, so both show only when the input
			// type is DataSet.
			nameToIOTypeMapping.Add(FilterDataActivity.InputDataSetProperty.Name, IOType.DataSet);
			nameToIOTypeMapping.Add(FilterDataActivity.InputTableNameProperty.Name, IOType.DataSet);
			nameToIOTypeMapping.Add(FilterDataActivity.InputDataViewProperty.Name, IOType.DataView);
		}
	}
}
