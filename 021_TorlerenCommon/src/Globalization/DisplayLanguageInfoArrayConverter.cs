using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Torleren.Common.Globalization
{
    /// <summary>
    /// <see cref="TypeConverter"/> for converting an
    /// array of <see cref="DisplayLanguageInfo" />
    /// instances to and from a <see cref="string"/>.
    /// </summary>
    public class DisplayLanguageInfoArrayConverter : TypeConverter
	{
		public static readonly string EmptyStringRepresentation = "(None)";
		/// <summary>
		/// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="destinationType">A <see cref="Type"/> that represents the type you want to convert to. </param>
		/// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof (System.String))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Converts the specified value object to the specified type.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="culture">An optional <see cref="CultureInfo"/>. If not supplied, the current culture is assumed.</param>
		/// <param name="value">The <see cref="object"/> to convert.</param>
		/// <param name="destinationType">The <see cref="Type"/> to convert the value parameter to.</param>
		/// <returns>An <see cref="object"/> that represents the converted value.</returns>
		/// <exception cref="ArgumentNullException">value or destinationType are nulls.</exception>
		/// <exception cref="ArgumentException"><paramref name="value"/> is not an array of <see cref="DisplayLanguageInfo"/>.</exception>
		/// <exception cref="NotSupportedException">Conversion is not supported.</exception>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Value type is checked before destinationType, so a wrong value type reports
			// ArgumentException first.
			ArgumentCheck.IsNotNull(value,"value");

            DisplayLanguageInfo[] displayLanguages = value as DisplayLanguageInfo[];

			if (displayLanguages == null)
			{
                throw new ArgumentException(string.Format("A {0} was specified where a {1} was expected.", value.GetType().FullName, typeof(DisplayLanguageInfo[]).FullName), "value");
			}

            ArgumentCheck.IsNotNull(destinationType, "destinationType");

            if (destinationType != typeof(System.String))
            {
                throw new NotSupportedException("only converstion to typeof(string) is supported");
            }

            // An empty array is shown as "(None)" rather than an empty string.
            if (displayLanguages.Length == 0)
            {
                return EmptyStringRepresentation;
            }

			StringBuilder stringRepresentation = new StringBuilder();
            // Joins culture display names with ", ", for example "English, German".
            for (int i = 0; i < displayLanguages.Length; i++)
            {
                DisplayLanguageInfo displayLanguage = displayLanguages[i];
                if (i < displayLanguages.Length - 1)
                {
					stringRepresentation.AppendFormat("{0}, ", displayLanguage.Culture.DisplayName);
                }
                else
                {
					stringRepresentation.Append(displayLanguage.Culture.DisplayName);
                }
            }

			return stringRepresentation.ToString();
		}
	}
}
