using System;
using System.ComponentModel;
using System.Windows.Forms;
using Torleren.Vellelia.General.Server.UserInterface;

namespace Torleren.Vellelia.Planning.Server.UserInterface
{
	/// <summary>
	/// Type editor for the plan status tag data type dropdown list
	/// </summary>
	public class StatusTagDataTypeDropDownListTypeEditor : DropDownListTypeEditor
	{
		#region Overrides
		/// <summary>
		/// Fills the listbox with the valid data types for the plan status tags
		/// </summary>
		protected override void FillInList(ITypeDescriptorContext context, IServiceProvider provider, ListBox listBox)
		{
			// A null context is rejected even though the list below does not depend on it.
			if (context == null)
				throw new ArgumentNullException("context");

			// Only these type codes are offered as plan status tag data types; boxed TypeCode
			// values are added so the list shows the enum names.
			object[] dataTypes = new object[]
			{
				TypeCode.Byte,
				TypeCode.Char,
				TypeCode.Double,
				TypeCode.Int16,
				TypeCode.Int32,
				TypeCode.Int64,
				TypeCode.Single,
				TypeCode.String
			};
			
			listBox.Items.AddRange(dataTypes);
		}
		#endregion
	}
}
