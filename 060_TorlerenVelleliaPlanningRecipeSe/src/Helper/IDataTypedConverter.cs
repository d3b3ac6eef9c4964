using System;
using System.ComponentModel;
using System.Globalization;
using Torleren.Vellelia.Framework;

namespace Torleren.Vellelia.Planning.Recipe.Server.Helper
{
	/// <summary>
	/// Converts a property value of an <see cref="IDataTyped"/> item from and to text in the
	/// item's data type.
	/// </summary>
	public class IDataTypedConverter : TypeConverter
	{
		/// <summary>
		/// Converts a value to the type; null when it does not convert.
		/// </summary>
		public static object GetNewValue(object oldValue, TypeCode newDataType, IFormatProvider formatProvider)
		{
			try
			{
				return Convert.ChangeType(oldValue, newDataType, formatProvider);
			}
			catch (FormatException)
			{
				return null;
			}
			catch (InvalidCastException)
			{
				return null;
			}
			catch (OverflowException)
			{
				return null;
			}
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			IDataTyped item = context == null ? null : context.Instance as IDataTyped;
			string text = value as string;
			if (item == null || text == null)
			{
				return base.ConvertFrom(context, culture, value);
			}
			return text.Length == 0 ? null : GetNewValue(text, item.DataType, culture);
		}
	}
}
