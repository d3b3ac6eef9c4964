/*
 * Adapter designer for SubmitDataActivity that controls what the property grid shows.
 * PreFilterProperties hides every input property except the one matching the activity's InputType.
 * It shows the filter-column and view properties only when CheckForRecordUpdate is true, and moves
 * AdapterFields and AdapterGuid into the input category. OnActivityChanged refreshes the type
 * descriptor when InputType or CheckForRecordUpdate changes, so the filtering runs again with the
 * new values.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    /// <summary>
    /// Inherits AdapterDesigner, so the GUID assignment in Initialize also applies to
    /// SubmitDataActivity.
    /// </summary>
    public sealed class SubmitDataDesigner : AdapterDesigner
    {
        /// <summary>
        /// Maps an input property name to the InputType value under which that property is visible.
        /// The map is filled once per designer instance by the constructor.
        /// </summary>
        private Dictionary<string, IOType> nameToIOTypeMapping = new Dictionary<string, IOType>(4);

        public SubmitDataDesigner()
        {
            setupNameToIOTypeMapping();
        }

        private void setupNameToIOTypeMapping()
        {
            // Both the data set property and the table name property map to DataSet, so both are
            // shown together when InputType is DataSet.
            nameToIOTypeMapping.Add(SubmitDataActivity.InputDataSetProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(SubmitDataActivity.InputTableNameProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(SubmitDataActivity.InputDataViewProperty.Name, IOType.DataView);
            nameToIOTypeMapping.Add(SubmitDataActivity.InputDataRowProperty.Name, IOType.DataRow);
            nameToIOTypeMapping.Add(SubmitDataActivity.InputDataRowViewProperty.Name, IOType.DataRowView);
        }

        /// <summary>
        /// Each matching property descriptor is replaced by a copy with a new attribute. Properties
        /// not named here pass through unchanged.
        /// </summary>
        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);

            if (Activity != null && Activity is SubmitDataActivity)
            {
                SubmitDataActivity submitDataActivity = Activity as SubmitDataActivity;
                // The keys are copied first because entries are reassigned inside the loop, and
                // changing a dictionary while enumerating its own key collection can throw.
                ArrayList keys = new ArrayList(properties.Keys);
                foreach (object key in keys)
                {
                    object value = properties[key];
                    PropertyDescriptor propDescriptor = value as PropertyDescriptor;
                    // Example: with InputType set to DataView, only InputDataView gets
                    // Browsable(true). InputDataSet, InputTableName, InputDataRow and
                    // InputDataRowView get Browsable(false).
                    if (nameToIOTypeMapping.ContainsKey(propDescriptor.Name))
                    {
                        // Set the browsable attribute of the property to set visibility on the property grid.
                        // If we are properly have the input data property then this property should be visible.
                        // Otherwise, it should not.
                        bool visible = submitDataActivity.InputType == nameToIOTypeMapping[propDescriptor.Name];
                        properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), propDescriptor, new BrowsableAttribute(visible));
                    }
                    else if (propDescriptor.Name == SubmitDataActivity.FilterColumnsProperty.Name ||
                        propDescriptor.Name == SubmitDataActivity.ViewProperty.Name)
                    {
                        // The filter columns and view are shown only while CheckForRecordUpdate is
                        // true and hidden otherwise.
                        properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), propDescriptor, new BrowsableAttribute(submitDataActivity.CheckForRecordUpdate));
                    }
                    else if (propDescriptor.Name == "AdapterFields"
                         || propDescriptor.Name == "AdapterGuid")
                    {
                        // Only the category is changed for these two adapter properties; their
                        // visibility is left as the base designer set it.
                        properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), propDescriptor,
                            new CategoryAttribute(AssemblyResources.GetString("VelleliaActivities.SubmitDataActivity.Input.Category")));
                    }
                }
            }
        }

        /// <summary>
        /// Only changes to InputType or CheckForRecordUpdate alter the visibility rules above, so
        /// other member changes do not trigger a refresh.
        /// </summary>
        protected override void OnActivityChanged(ActivityChangedEventArgs e)
        {
            base.OnActivityChanged(e);

            if (e.Member != null)
            {
                // InputType changed, or CheckForRecordUpdate
                if (e.Member.Name == SubmitDataActivity.InputTypeProperty.Name
                    || e.Member.Name == SubmitDataActivity.CheckForRecordUpdateProperty.Name)
                {
                    // Refresh clears the cached property set, so the grid reads it again and
                    // PreFilterProperties re-applies visibility using the new value.
                    TypeDescriptor.Refresh(e.Activity);
                }
            }
        }
    }
}
