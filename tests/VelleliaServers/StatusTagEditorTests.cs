/*
 * Checks that the status-tag data-type editor offers a fixed list of type codes through a fake
 * drop-down service. It then checks that a status tag built inside a project re-types its success
 * and failure values to the picked type. The fake service records what the editor put in the list
 * and answers with a pick of its own, and that pick feeds the second half of the test.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Planning.Server;
using Torleren.Vellelia.Planning.Server.UserInterface;
using Xunit;

namespace Torleren.Vellelia.Servers.Tests
{
	public class StatusTagEditorTests
	{
		/// <summary>
		/// Plays the editor service, the service provider and the type-descriptor context at once,
		/// so one instance can be passed to EditValue as both provider and context.
		/// </summary>
		sealed class PickingService : IWindowsFormsEditorService, IServiceProvider, ITypeDescriptorContext
		{
			public object[] Offered;

			public void DropDownControl(Control control)
			{
				ListBox list = (ListBox)control;
				Offered = new object[list.Items.Count];
				list.Items.CopyTo(Offered, 0);
				// The editor is expected to return this selection; Double differs from the Int32
				// start value, so a passing test shows that the pick came back and not the old
				// value.
				list.SelectedItem = TypeCode.Double;
			}

			public void CloseDropDown() { }
			public DialogResult ShowDialog(Form dialog) { return DialogResult.None; }
			/// <summary>
			/// Only the editor service is offered; any other service request gets null.
			/// </summary>
			public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
			public IContainer Container { get { return null; } }
			public object Instance { get { return null; } }
			public PropertyDescriptor PropertyDescriptor { get { return null; } }
			public bool OnComponentChanging() { return true; }
			public void OnComponentChanged() { }
		}

		[Fact]
		public void DataTypeEditorOffersTheStatusTagTypesAndValuesFollowThePick()
		{
			PickingService service = new PickingService();
			object picked = new StatusTagDataTypeDropDownListTypeEditor().EditValue(service, service, TypeCode.Int32);
			Assert.Equal(new object[] { TypeCode.Byte, TypeCode.Char, TypeCode.Double, TypeCode.Int16, TypeCode.Int32, TypeCode.Int64, TypeCode.Single, TypeCode.String }, service.Offered);
			Assert.Equal(TypeCode.Double, picked);

			Project project = new Project("Plant", new DisplayLanguageInfo(CultureInfo.InvariantCulture));
			PlanningReportingPoint point = project.AddNew<ApplicationsFolder>("Area", ChangeContext.User).AddNew<PlanningReportingPoint>("Line1");
			TagDownloadAction action = ((PlanningActionsFolder)point.Items["Actions"]).AddNew<TagDownloadAction>("Download");
			StatusTag tag = action.AddNew<StatusTag>("Done");
			tag.SuccessValue = 1;
			tag.FailureValue = "x";
			// The type is set after the values: the test expects 1 to become 1.0, and "x", which
			// has no Double form, to be dropped to null.
			tag.DataType = (TypeCode)picked;
			Assert.Equal(1.0, tag.SuccessValue);
			Assert.Null(tag.FailureValue);
			// DateTime is not among the offered codes, and the setter is expected to refuse it.
			Assert.Throws<ArgumentOutOfRangeException>(() => tag.DataType = TypeCode.DateTime);
		}
	}
}
