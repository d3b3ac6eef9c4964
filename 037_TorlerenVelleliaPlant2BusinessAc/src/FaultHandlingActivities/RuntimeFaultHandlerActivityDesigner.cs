/*
 * Gives the runtime fault handler activity its look in the workflow designer: the attribute on the
 * designer class attaches the theme class, and the theme draws the activity with no drop shadow,
 * black text, a solid grey border two units wide and a horizontal gradient from NavajoWhite to
 * LightSalmon.
 */
using System.Drawing;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Drawing.Drawing2D;

using Torleren.Vellelia.Plant2Business.Common;
using Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities;
using Torleren.Vellelia.Workflow.Common;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
	[ActivityDesignerTheme(typeof(RuntimeFaultHandlerActivityDesignerTheme))]
	public sealed class RuntimeFaultHandlerActivityDesigner : VelleliaActivityDesigner
	{
        /// <summary>
        /// All drawing settings come from the theme named in the attribute, so the constructor adds
        /// nothing to the base designer.
        /// </summary>
        public RuntimeFaultHandlerActivityDesigner() : base()
		{
		}
	}
	
	internal sealed class RuntimeFaultHandlerActivityDesignerTheme : CompositeDesignerTheme
	{
		public RuntimeFaultHandlerActivityDesignerTheme(WorkflowTheme theme) : base(theme)
		{
			this.ShowDropShadow = false;

			// Foreground colour
			this.ForeColor = Color.Black;

			// Border colours
			this.BorderColor = ColorTranslator.FromHtml("#8C8E8C");
			this.BorderPen.Width = 2;
			this.BorderStyle = DashStyle.Solid;

			// Backround colours
			this.BackgroundStyle = LinearGradientMode.Horizontal;
			this.BackColorStart = Color.NavajoWhite;
			this.BackColorEnd = Color.LightSalmon;
		}
	}
}
