using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Workflow.Common.Resources;

namespace Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities
{
	/// <summary>
	/// Designer for the PivotData activity
	/// </summary>
	public class PivotDataDesigner : AdapterDesigner
	{
		/// <summary>
		/// The collection to hold the mapping between property name to IOType
		/// </summary>
		private readonly Dictionary<string, IOType> nameToIOTypeMapping = new Dictionary<string, IOType>();

		/// <summary>
		/// Default constructor
		/// </summary>
		public PivotDataDesigner()
		{
			setupNameToIOTypeMapping();
		}

		/// <summary>
		/// Prefilter properties - hide those which are input/output type-incompatible
		/// </summary>
		/// <param name="properties">Properties to filter</param>
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);

			// Make updated Input/Output properties read only
			if ((Activity != null) && (Activity is PivotDataActivity))
			{
				PivotDataActivity activity = Activity as PivotDataActivity;
				ArrayList propertyList = new ArrayList(properties.Keys);
				foreach (object key in propertyList)
				{
					object value = properties[key];
					PropertyDescriptor propertyDescriptor = value as PropertyDescriptor;

					// Adapter properties
					if (nameToIOTypeMapping.ContainsKey(propertyDescriptor.Name))
					{
						// The name prefix decides which setting governs a property. For example,
						// "OutputDataView" is shown only when OutputType is DataView, and
						// "InputTableName" only when InputType is DataSet.
						bool show = ((propertyDescriptor.Name.Substring(0, 6) == "Output")) ? (activity.OutputType == nameToIOTypeMapping[propertyDescriptor.Name])
							: (activity.InputType == nameToIOTypeMapping[propertyDescriptor.Name]);
						properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), propertyDescriptor, new BrowsableAttribute(show));
					}
					// These need to be browsable for datasource configuration to work
					else if (propertyDescriptor.Name == AdapterActivity.AdapterGuidProperty.Name ||
						propertyDescriptor.Name == "AdapterFields")
					{
						// The descriptor is recreated with no new attributes, so the adapter GUID
						// and fields keep their browsability.
						properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), propertyDescriptor);
					}
				}
			}
		}

		/// <summary>
		/// OnActivityChanged
		/// </summary>
		/// <param name="e">The activity changed event arguments</param>
		protected override void OnActivityChanged(ActivityChangedEventArgs e)
		{
			base.OnActivityChanged(e);
			if (e.Member != null)
			{
				if (e.Member.Name == PivotDataActivity.InputTypeProperty.Name || e.Member.Name == PivotDataActivity.OutputTypeProperty.Name)
				{
					// Changing either type setting changes which properties are visible, so the
					// property grid has to be rebuilt.
					TypeDescriptor.Refresh(e.Activity);
				}
			}
		}

		/// <summary>
		/// Setup mapping between the properties and their corrsponding IOType
		/// </summary>
		private void setupNameToIOTypeMapping()
		{
			// Table names are grouped with DataSet because they only apply when a DataSet is in
			// use.
			nameToIOTypeMapping.Add(PivotDataActivity.InputDataSetProperty.Name, IOType.DataSet);
			nameToIOTypeMapping.Add(PivotDataActivity.InputTableNameProperty.Name, IOType.DataSet);
			nameToIOTypeMapping.Add(PivotDataActivity.InputDataViewProperty.Name, IOType.DataView);
			nameToIOTypeMapping.Add(PivotDataActivity.OutputDataSetProperty.Name, IOType.DataSet);
			nameToIOTypeMapping.Add(PivotDataActivity.OutputTableNameProperty.Name, IOType.DataSet);
			nameToIOTypeMapping.Add(PivotDataActivity.OutputDataViewProperty.Name, IOType.DataView);
		}
	}
}
