namespace Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;
    using System.Collections.Generic;
    using Torleren.Vellelia.Plant2Business.Activities.Mapping;
    using Torleren.Common.Globalization;

    /// <summary>
    /// Provides the designer support for the <see cref="SchemaTransformActivity"/>.
    /// </summary>
    public class SchemaTransformDesigner : MappingActivityDesigner
    {
        /// <summary>
        /// Maps each input and output property name to the data kind under which it is shown. Both
        /// table name properties share DataSet, so they appear together with their data set.
        /// </summary>
        private Dictionary<string, Plant2Business.Activities.IOType> nameToIOTypeMapping = new Dictionary<string, IOType>(8);

        /// <summary>
        /// Constructs an instance of <see cref="SchemaTransformDesigner"/>.
        /// </summary>
        public SchemaTransformDesigner()
        {
            setupNameToIOTypeMapping();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each property name may appear only once.
        /// </summary>
        private void setupNameToIOTypeMapping()
        {
            nameToIOTypeMapping.Add(SchemaTransformActivity.InputDataSetProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(SchemaTransformActivity.InputTableNameProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(SchemaTransformActivity.InputDataViewProperty.Name, IOType.DataView);
            nameToIOTypeMapping.Add(SchemaTransformActivity.InputDataRowProperty.Name, IOType.DataRow);
            nameToIOTypeMapping.Add(SchemaTransformActivity.InputDataRowViewProperty.Name, IOType.DataRowView);
            nameToIOTypeMapping.Add(SchemaTransformActivity.OutputDataSetProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(SchemaTransformActivity.OutputTableNameProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(SchemaTransformActivity.OutputDataViewProperty.Name, IOType.DataView);
            nameToIOTypeMapping.Add(SchemaTransformActivity.OutputDataRowProperty.Name, IOType.DataRow);
            nameToIOTypeMapping.Add(SchemaTransformActivity.OutputDataRowViewProperty.Name, IOType.DataRowView);

        }

        /// <summary>
        /// Defines the activity designer
        /// </summary>
        /// <param name="activity">The <see cref="Activity"/> to associate with this activity designer.</param>
        /// <exception cref="ArgumentException"><paramref name="activity"/> is not the same type or does not inherit from the type specified by the <see cref="System.Workflow.ComponentModel.Design.ActivityDesignerTheme.NativeActivityType"/> property.</exception> 
        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
        }

        /// <summary>
        /// Changes the set of member properties of the component. 
        /// </summary>
        /// <param name="properties">A <see cref="IDictionary"/> that contains a collection of member properties.</param>
        protected override void PreFilterProperties(System.Collections.IDictionary properties)
        {
            base.PreFilterProperties(properties);
            if (Activity != null && Activity is SchemaTransformActivity)
            {
                SchemaTransformActivity schemaTransformActivity = Activity as SchemaTransformActivity;
                // The keys are copied first because entries are replaced inside the loop, which
                // would otherwise change the dictionary while it is being enumerated.
                ArrayList keys = new ArrayList(properties.Keys);
                foreach (Object key in keys)
                {
                    object value = properties[key];
                    PropertyDescriptor propDesc = value as PropertyDescriptor;
                    if (nameToIOTypeMapping.ContainsKey(propDesc.Name))
                    {
                        // The first six characters decide the side: names starting with "Output"
                        // are matched against OutputType, all others against InputType. Every
                        // mapped name is at least six characters, so Substring cannot throw here.
                        bool isOutput = (propDesc.Name.Substring(0, 6) == "Output");
                        bool isBrowseable = isOutput ? schemaTransformActivity.OutputType == nameToIOTypeMapping[propDesc.Name] :
                                                       schemaTransformActivity.InputType == nameToIOTypeMapping[propDesc.Name];
                        // CreateProperty wraps the descriptor with a new Browsable flag, so a
                        // property whose kind was not chosen is hidden from the property grid
                        // rather than removed.
                        properties[key] = TypeDescriptor.CreateProperty(this.Activity.GetType(), propDesc, new BrowsableAttribute(isBrowseable));
                    }
                    else if (propDesc.Name == "Source") // localize Source category
                    {
                        // Replaces the Source group heading with the translated input heading from
                        // the assembly resources.
                        properties[key] = TypeDescriptor.CreateProperty(this.Activity.GetType(), propDesc, new CategoryAttribute(AssemblyResources.GetString(("DataTransformationActivities.SchemaTransformActivity.Input.Category"))));
                    }
                    else if (propDesc.Name == "Target") // localize Target category
                    {
                        properties[key] = TypeDescriptor.CreateProperty(this.Activity.GetType(), propDesc, new CategoryAttribute(AssemblyResources.GetString(("DataTransformationActivities.SchemaTransformActivity.Output.Category"))));
                    }
                }
            }
        }

        /// <summary>
        /// Updates the member properties of the component based on the current state of the component. 
        /// </summary>
        /// <param name="e">The changed event args</param>
        protected override void OnActivityChanged(ActivityChangedEventArgs e)
        {
            base.OnActivityChanged(e);
            // Only a change of InputType or OutputType affects which settings are browsable; other
            // edits need no refresh.
            if ((e.Member != null) &&
                (e.Member.Name == SchemaTransformActivity.InputTypeProperty.Name ||
                e.Member.Name == SchemaTransformActivity.OutputTypeProperty.Name))
            {
                // Refreshing discards the cached descriptors, so PreFilterProperties runs again
                // and the shown input or output settings follow the newly chosen data kind.
                TypeDescriptor.Refresh(e.Activity);
            }
        }
    }
}
