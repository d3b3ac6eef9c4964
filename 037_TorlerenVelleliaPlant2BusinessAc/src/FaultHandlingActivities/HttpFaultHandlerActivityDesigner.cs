/*
 * Gives HTTP fault handler activities their own look in the workflow designer. The designer class
 * adds nothing to its base; its theme attribute links it to the composite theme below, whose
 * constructor sets every drawing choice.
 */
using System.Workflow.ComponentModel.Design;
using Torleren.Vellelia.Workflow.Common.Activities;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.ComponentModel.Design;
using Torleren.Vellelia.Workflow.Common.Resources;
using System.Drawing;
using System.Drawing.Design;
using Torleren.Common;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// The designer for HTTP fault handler activities
    /// </summary>
    [ActivityDesignerTheme(typeof(HttpFaultHandlerActivityDesignerTheme))]
    public sealed class HttpFaultHandlerActivityDesigner : VelleliaActivityDesigner
    {
    }

    /// <summary>
    /// The theme for the http event fault handlers
    /// </summary>
    internal sealed class HttpFaultHandlerActivityDesignerTheme : CompositeDesignerTheme
    {
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="theme"></param>
        public HttpFaultHandlerActivityDesignerTheme(WorkflowTheme theme)
            :base(theme)
        {
            // Draws the handler flat, with no shadow under its shape.
            ShowDropShadow = false;
            ForeColor = Color.Black;
            BorderColor = ColorTranslator.FromHtml(@"#8C8E8C");
            // The border pen is widened to two and drawn as an unbroken line.
            BorderPen.Width = 2;
            BorderStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            // The background is filled with a gradient that runs left to right, from the start
            // colour to the end colour.
            BackgroundStyle = System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
            BackColorStart = Color.NavajoWhite;
            BackColorEnd = Color.LightSalmon;
        }
    }
}
