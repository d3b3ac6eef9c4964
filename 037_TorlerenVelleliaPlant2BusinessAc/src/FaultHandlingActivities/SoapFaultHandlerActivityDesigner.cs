using System.Drawing;
using System.Drawing.Drawing2D;
using Torleren.Vellelia.Workflow.Common.Activities;
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
	/// <summary>
	/// Activity designer class for <see cref="SoapFaultHandlerActivity"/>.
	/// </summary>
	[ActivityDesignerTheme(typeof(SoapFaultHandlerActivityDesignerTheme))]
	public sealed class SoapFaultHandlerActivityDesigner : VelleliaActivityDesigner
	{
	}

	/// <summary>
	///  Theming activity designer class for <see cref="SoapFaultHandlerActivity"/>.
	/// </summary>
	internal sealed class SoapFaultHandlerActivityDesignerTheme : CompositeDesignerTheme
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="theme">Theme to apply</param>
		public SoapFaultHandlerActivityDesignerTheme(WorkflowTheme theme)
			: base(theme)
		{
			// This fixed palette sets fault handlers apart from other activities in the designer.
			ShowDropShadow = false;
			ForeColor = Color.Black;
			BorderColor = ColorTranslator.FromHtml("#8C8E8C");
			// The pen is widened after the border colour has been set, so the border is drawn two
			// pixels wide.
			BorderPen.Width = 2;
			BorderStyle = DashStyle.Solid;
			BackgroundStyle = LinearGradientMode.Horizontal;
			BackColorStart = Color.NavajoWhite;
			BackColorEnd = Color.LightSalmon;
		}
	}
}
