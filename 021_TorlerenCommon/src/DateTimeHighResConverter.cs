/*
 * Converts strings to DateTime values and DateTime values to strings in the high-resolution format
 * of DateTimeHelper, and leaves every other source or destination type to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Torleren.Common
{
	/// <summary>
	/// Converts values to and from high resolution dates and times.
	/// </summary>
	/// <remarks>
    /// See <see cref="DateTimeHelper.ToHighResString(DateTime)"/> and <see cref="DateTimeHelper.FromHighResString(string)"/> for more details.
	/// </remarks>
	public sealed class DateTimeHighResConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// A null or non-string value skips the parse and goes to the base converter.
			string stringValue = value as string;
			if (stringValue != null)
				return DateTimeHelper.FromHighResString(stringValue);
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// A null value is rejected here, while ConvertFrom passes null on to the base.
			if (value == null)
				throw new ArgumentNullException("value");

			if (!(value is DateTime))
				throw new ArgumentException(String.Format("A {0} was specified where a {1} was expected.", value.GetType().FullName, typeof(DateTime).FullName), "value");

			// The value is type-checked before the destination, so a non-DateTime value throws
			// ArgumentException even when the destination is not string.
			if (destinationType == typeof(string))
				return DateTimeHelper.ToHighResString((DateTime)value);

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
