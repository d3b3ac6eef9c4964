using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Defines the designer for the set row error activity.
    /// </summary>
    [ActivityDesignerTheme(typeof(SetRowErrorDesignerTheme))]
    public sealed class SetRowErrorDesigner : VelleliaActivityDesigner
    {
        /// <summary>
        /// Adds nothing beyond the base initialization; the class exists to attach
        /// SetRowErrorDesignerTheme.
        /// </summary>
        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
        }
    }
}
