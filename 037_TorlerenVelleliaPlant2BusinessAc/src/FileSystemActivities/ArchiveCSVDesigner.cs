/*
 * Designer for ArchiveCSVActivity that shows in the property grid only the input properties
 * belonging to the activity's current InputType. The constructor builds a map from each input
 * property name to its IOType. PreFilterProperties marks each mapped property as browsable or
 * hidden. OnActivityChanged refreshes the type descriptor when InputType changes, so the filter
 * runs again.
 */
using System.Collections.Generic;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Resources;
using System.Collections;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FileSystemActivities
{
    /// <summary>
    /// Defines the designer for the <see cref="ArchiveCSVActivity"/> activity.
    /// </summary>
    public sealed class ArchiveCSVDesigner : VelleliaActivityDesigner
    {
        #region Private Fields
        // contains the name of the property and the IOType that is valid for that property
        Dictionary<string, IOType> nameToIOTypeMapping = new Dictionary<string, IOType>(2);
        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="ArchiveCSVDesigner"/>.
        /// </summary>
        public ArchiveCSVDesigner() : base()
        {
            // The map has to be filled here, before the first PreFilterProperties call reads it.
            setupNameToIOTypeMapping();
        }

        void setupNameToIOTypeMapping()
        {
            // Both data set properties map to DataSet, so they show and hide together.
            nameToIOTypeMapping.Add(ArchiveCSVActivity.InputDataSetProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(ArchiveCSVActivity.InputTableNameProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(ArchiveCSVActivity.InputDataViewProperty.Name, IOType.DataView);
        }

        #region Property Overrides
        #region PreFilterProperties
        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            if (Activity != null && Activity is ArchiveCSVActivity)
            {
                ArchiveCSVActivity activity = Activity as ArchiveCSVActivity;

                // Loop through the properties and insert or hide additional properties
                ArrayList keys = new ArrayList(properties.Keys);
                // The keys are copied into a list first because properties[key] is reassigned
                // inside the loop, and that would change the dictionary while it is being
                // enumerated.
                foreach (object key in keys)
                {
                    object value = properties[key];
                    PropertyDescriptor p = value as PropertyDescriptor;

                    if (nameToIOTypeMapping.ContainsKey(p.Name))
                    {
                        // Example: InputType DataView gives false for InputDataSet and
                        // InputTableName, and true for InputDataView. Properties that are not in
                        // the map stay as they are.
                        bool showProperty = activity.InputType == nameToIOTypeMapping[p.Name];
                        // The descriptor is replaced with a copy that keeps p's attributes and
                        // adds a BrowsableAttribute.
                        properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), p, new BrowsableAttribute(showProperty));
                    }
                }
            }
        }
        #endregion

        protected override void OnActivityChanged(ActivityChangedEventArgs e)
        {
            base.OnActivityChanged(e);

            // e.Member can be null when the change is not tied to one member. Only an InputType
            // change triggers a refresh, which makes the designer rebuild the property list
            // through PreFilterProperties.
            if (e.Member != null && e.Member.Name == ArchiveCSVActivity.InputTypeProperty.Name)
            {
                TypeDescriptor.Refresh(e.Activity);
            }
        }
        #endregion
    }
}
