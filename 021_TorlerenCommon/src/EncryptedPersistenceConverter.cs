using System;
using System.ComponentModel;
using System.Globalization;

namespace Torleren.Common
{
	/// <summary>
	/// Converter for converting encrypted persisting values individually (contained within some UiData object).
	/// </summary>
	public sealed class EncryptedPersistenceConverter : TypeConverter
	{
		/// <summary>
		/// Converts from string.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sourceType"></param>
		/// <returns></returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(String);
		}

		/// <summary>
		/// Converts from an encrypted string to the plain value.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="culture"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Null and empty strings map to the empty string in both directions and are never
			// encrypted or decrypted, so they round-trip as empty.
			if (value is string || value == null)
			{
				if (!string.IsNullOrEmpty(value as string))
					return Encryption.DecryptString((string)value);
				else
					return String.Empty;
			}
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Converts the plain value to an encrypted string.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="culture"></param>
		/// <param name="value"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				if (value is string || value == null)
				{
					if (!string.IsNullOrEmpty(value as string))
						return Encryption.EncryptString((string)value);
					else
						return String.Empty;
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
