/*
 * Adjusts how the property grid shows a database source activity. After the base designer filters
 * the properties, the AdapterGuid and AdapterFields descriptors are rebuilt with a category taken
 * from a resource key, so both are listed under that output category.
 */
using System.Collections;
using System.ComponentModel;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Workflow.Common.Resources;

namespace Torleren.Vellelia.Plant2Business.Activities.DatabaseServerActivities
{
    class DatabaseSourceDesigner : AdapterDesigner
    {
        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);

            // The keys are copied first because entries are replaced inside the loop, which
            // enumerating the live Keys collection would not allow.
            ArrayList orderedKeys = new ArrayList(properties.Keys);
            foreach (object key in orderedKeys)
            {
                object value = properties[key];
                PropertyDescriptor propertyDescriptor = value as PropertyDescriptor;
                if (propertyDescriptor.Name == AdapterActivity.AdapterGuidProperty.Name
                    || propertyDescriptor.Name == "AdapterFields")
                {
                    // CreateProperty returns a copy of the descriptor with the added category
                    // attribute; it replaces the original under the same key.
                    properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(),
                                                                    propertyDescriptor,
                                                                    new SRCategoryAttribute(
                                                                        "DatabaseServerActivities.DatabaseSourceActivity.Output.Category"));
                }
            }
        }
    }
}
