namespace Torleren.Vellelia.Plant2Business.Activities {
    using System.CodeDom;
    using System.IO.IsolatedStorage;
    using System.Runtime;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.ComponentModel.Design;
    using System.Workflow.Runtime;

    using System.ComponentModel.Design;
    using Torleren.Vellelia.Workflow.Common;
    using Torleren.Vellelia.Workflow.Diagnostics;
    using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
    using Torleren.Vellelia.Plant2Business.Activities.Mapping;

    /// <summary>
    /// Root designer for the workflow; it adds nothing to the sequential designer, so the activity
    /// is edited on the canvas like any sequential workflow.
    /// </summary>
    public class Plant2BusinessActivityDesigner : SequentialActivityDesigner
    {

    }
}
