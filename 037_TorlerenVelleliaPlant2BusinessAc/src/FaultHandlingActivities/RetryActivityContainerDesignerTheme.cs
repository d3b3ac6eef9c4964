using System.Drawing;
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
	/// <summary>
	/// Custom CompositeDesignerTheme definition for the RetryActivityContainerDesigner.
	/// </summary>
	sealed internal class RetryActivityContainerDesignerTheme : CompositeDesignerTheme
	{
		/// <summary>
		/// RetryActivityContainerDesignerTheme
		/// </summary>
		/// <param name="theme">The workflow theme</param>
		public RetryActivityContainerDesignerTheme(WorkflowTheme theme)
			: base(theme)
		{
			// Override the base theme
			ShowDropShadow = false;
			// Draws a dotted grey border over a horizontal gradient from NavajoWhite to
			// LightSalmon, with no drop shadow. This sets the container apart from normal
			// sequences.
			ForeColor = Color.Black;
			BorderColor = Color.Gray;
			BorderPen.Width = 1.0f;
			ConnectorEndCap = LineAnchor.None;
			BorderStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			BackgroundStyle = System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
			BackColorStart = Color.NavajoWhite;
			BackColorEnd = Color.LightSalmon;
		}
	}
}
