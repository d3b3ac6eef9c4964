// Design time only: the workflow designer host does not run on Mono, so this compiles but is never shown.
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Plant2Business.Common.UserInterface
{
    /// <summary>The designer of the database destination activity.</summary>
    public class DatabaseDestinationDesigner : ActivityDesigner
    {
    }
}
