/*
 * Composite theme for SetRowErrorDesigner, applied through that designer's ActivityDesignerTheme
 * attribute. Its settings match RetrySequenceDesignerTheme: no drop shadow, black text, a 2-pixel
 * solid grey border and a horizontal NavajoWhite-to-LightSalmon gradient.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    internal sealed class SetRowErrorDesignerTheme : CompositeDesignerTheme
    {
        public SetRowErrorDesignerTheme(WorkflowTheme theme)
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
