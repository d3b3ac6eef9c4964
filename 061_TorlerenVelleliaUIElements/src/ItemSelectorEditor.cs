/*
 * Shows a drop-down list of the project items of the edited item whose type matches the property's
 * ItemSelectorAttribute, and returns the picked item, or its full name when the property is a
 * string. When there is no editor service, the instance is not an Item, or the attribute is
 * absent, the value is returned unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Torleren.Vellelia.Framework;

namespace Torleren.Vellelia.UIElements
{
	/// <summary>
	/// A property editor that picks an item of the project of the type the property's
	/// <see cref="ItemSelectorAttribute"/> names; a string property takes the item's full name.
	/// </summary>
	public class ItemSelectorEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService service = provider == null ? null
				: (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			Item owner = context == null ? null : context.Instance as Item;
			ItemSelectorAttribute selector = context == null || context.PropertyDescriptor == null ? null
				: (ItemSelectorAttribute)context.PropertyDescriptor.Attributes[typeof(ItemSelectorAttribute)];
			if (service == null || owner == null || selector == null)
			{
				return value;
			}
			using (ListBox listBox = new ListBox())
			{
				listBox.DisplayMember = "FullName";
				foreach (Item item in owner.Project.AllItems)
				{
					// With IncludeDerived, subclasses of ItemType match too; otherwise only items
					// of exactly that type are listed.
					if (selector.IncludeDerived ? selector.ItemType.IsInstanceOfType(item) : item.GetType() == selector.ItemType)
					{
						listBox.Items.Add(item);
					}
				}
				// DropDownControl blocks until the drop-down closes, so closing it on click lets
				// SelectedItem be read on the next line.
				listBox.Click += delegate { service.CloseDropDown(); };
				service.DropDownControl(listBox);
				Item picked = listBox.SelectedItem as Item;
				// Closing the list without choosing leaves SelectedItem null, and the old value
				// stays.
				if (picked == null)
				{
					return value;
				}
				return context.PropertyDescriptor.PropertyType == typeof(string) ? (object)picked.FullName : picked;
			}
		}
	}
}
