/*
 * Adapter designer for SubmitRuntimeDataActivity that regroups two inherited properties in the
 * property grid. PreFilterProperties lets the base designer build the list, then replaces the
 * AdapterFields and AdapterGuid descriptors with copies that carry a localized CategoryAttribute.
 * Both properties then appear under the input category read from the assembly resources.
 */
using System.Collections.Generic;
using System.Text;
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
using System.Workflow.Activities;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    public sealed class SubmitRuntimeDataDesigner : AdapterDesigner
    {
        Dictionary<string, IOType> nameToIOTypeMapping = new Dictionary<string, IOType>(4);

        public SubmitRuntimeDataDesigner()
        {
            setupNameToIOTypeMapping();
        }

        void setupNameToIOTypeMapping()
        {
            // Both data set input properties map to IOType.DataSet.
            nameToIOTypeMapping.Add(SubmitRuntimeDataActivity.InputDataSetProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(SubmitRuntimeDataActivity.InputTableNameProperty.Name, IOType.DataSet);
        }

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            if (Activity != null && Activity is SubmitRuntimeDataActivity)
            {
                // The keys are copied before the loop because entries are replaced during
                // iteration, and that would change the dictionary being enumerated.
                ArrayList keys = new ArrayList(properties.Keys);
                foreach (object key in keys)
                {
                    object value = properties[key];
                    PropertyDescriptor p = value as PropertyDescriptor;

                    // The properties are matched by their literal names, so if either one is
                    // renamed it no longer moves into this category, and no compile error is
                    // raised.
                    if (p.Name == "AdapterFields" || p.Name == "AdapterGuid")
                    {
                        // A copy of p carrying the new CategoryAttribute replaces the original;
                        // p's other attributes are kept.
                        properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), p,
                            new CategoryAttribute(AssemblyResources.GetString("VelleliaActivities.SubmitDataActivity.Input.Category")));
                    }
                }
            }
        }
    }
}
