using System.Windows.Forms.Design;

namespace Torleren.Common.Gui
{
    /// <summary>
    /// Lets a <see cref="WizardPage"/> take child controls in the designer.
    /// </summary>
    internal class WizardPageDesigner : ParentControlDesigner
    {
    }
}
