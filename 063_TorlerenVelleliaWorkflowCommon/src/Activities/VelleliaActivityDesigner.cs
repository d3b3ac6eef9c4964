// Design time only: the workflow designer host does not run on Mono, so this compiles but is never shown.
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Workflow.Common.Activities
{
    /// <summary>The base designer of the product's activities.</summary>
    public class VelleliaActivityDesigner : ActivityDesigner
    {
    }
}
