/*
 * Composite theme for the folder-contents iterator designer: no drop shadow, connectors drawn with
 * no start cap and an arrowhead at the end, black text, a 2-pixel solid grey border, and a
 * forward-diagonal gradient background from WhiteSmoke to SteelBlue.
 */
using System.Workflow.ComponentModel.Design;
using System.Drawing;
using System.Workflow.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Resources;
using System.Workflow.Activities;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;

namespace Torleren.Vellelia.Plant2Business.Activities.IterationActivities
{
    internal sealed class FolderContentsIteratorDesignerTheme : CompositeDesignerTheme
    {
        public FolderContentsIteratorDesignerTheme(WorkflowTheme theme)
            : base(theme)
        {
            ShowDropShadow = false;
            // The connector caps shape the lines between child activities: nothing at the start
            // and an arrowhead at the end, which shows the direction of flow.
            ConnectorStartCap = LineAnchor.None;
            ConnectorEndCap = LineAnchor.ArrowAnchor;

            this.ForeColor = Color.Black;
            this.BorderColor = ColorTranslator.FromHtml("#8C8E8C");
            this.BorderPen.Width = 2;
            this.BorderStyle = DashStyle.Solid;
            this.BackgroundStyle = LinearGradientMode.ForwardDiagonal;
            this.BackColorStart = Color.WhiteSmoke;
            this.BackColorEnd = Color.SteelBlue;
        }
    }
}
