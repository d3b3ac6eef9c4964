/*
 * Composite theme for RetrySequenceDesigner, applied through that designer's ActivityDesignerTheme
 * attribute: no drop shadow, black text, a 2-pixel solid grey border and a horizontal gradient
 * background from NavajoWhite to LightSalmon.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    internal sealed class RetrySequenceDesignerTheme : CompositeDesignerTheme
    {
        public RetrySequenceDesignerTheme(WorkflowTheme theme)
            : base(theme)
        {
            ShowDropShadow = false;

            this.ForeColor = Color.Black;
            this.BorderColor = ColorTranslator.FromHtml("#8C8E8C");
            this.BorderPen.Width = 2;
            this.BorderStyle = DashStyle.Solid;
            this.BackgroundStyle = LinearGradientMode.Horizontal;
            this.BackColorStart = Color.NavajoWhite;
            this.BackColorEnd = Color.LightSalmon;
        }
    }
}
