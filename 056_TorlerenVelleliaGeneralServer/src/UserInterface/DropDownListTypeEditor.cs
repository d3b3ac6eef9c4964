/*
 * Base for property-grid editors that show a list in a drop-down and return the clicked entry;
 * subclasses only fill the list.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Torleren.Vellelia.General.Server.UserInterface
{
	/// <summary>
	/// A property editor that picks the value from a drop-down list.
	/// </summary>
	public abstract class DropDownListTypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService service = provider == null ? null
				: (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			// Without the editor service the value is returned unchanged.
			if (service == null)
			{
				return value;
			}
			using (ListBox listBox = new ListBox())
			{
				FillInList(context, provider, listBox);
				listBox.SelectedItem = value;
				listBox.Click += delegate { service.CloseDropDown(); };
				// Blocks until the drop-down closes; a click closes it and keeps the clicked entry
				// as the selection.
				service.DropDownControl(listBox);
				// With no selection the old value is kept; the list box is disposed after the
				// result is taken.
				return listBox.SelectedItem ?? value;
			}
		}

		/// <summary>
		/// Puts the values into the list.
		/// </summary>
		protected abstract void FillInList(ITypeDescriptorContext context, IServiceProvider provider, ListBox listBox);
	}
}
