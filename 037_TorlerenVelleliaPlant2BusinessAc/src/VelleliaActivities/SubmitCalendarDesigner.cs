/*
 * Adapter designer for SubmitCalendarActivity. On construction it records CalendarKey, PeriodType
 * and Value under IOType.String in a property-name map, and it leaves attribute filtering to
 * AdapterDesigner first.
 */
using System;
using System.Collections.Generic;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Resources;
using System.Collections;
using System.Workflow.Activities;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    public sealed class SubmitCalendarDesigner : AdapterDesigner
    {
        /// <summary>
        /// The capacity of 5 is only an initial size; the setup method adds three entries.
        /// </summary>
        readonly Dictionary<string, IOType> nameToIOTypeMapping = new Dictionary<string, IOType>(5);

        public SubmitCalendarDesigner()
        {
            setupNameToIOTypeMapping();
        }

        void setupNameToIOTypeMapping()
        {
            // The keys come from each dependency property's registered Name, so they stay in step
            // with the names the property grid uses.
            nameToIOTypeMapping.Add(SubmitCalendarActivity.CalendarKeyProperty.Name, IOType.String);
            nameToIOTypeMapping.Add(SubmitCalendarActivity.PeriodTypeProperty.Name, IOType.String);
            nameToIOTypeMapping.Add(SubmitCalendarActivity.ValueProperty.Name, IOType.String);
        }

        protected override void PreFilterAttributes(IDictionary properties)
        {
            // The base filtering runs first, before the type test on the activity below.
            base.PreFilterAttributes(properties);

            if (Activity != null && Activity is SubmitCalendarActivity)
            {
                new SubmitCalendarActivity();
            }
        }
    }
}
