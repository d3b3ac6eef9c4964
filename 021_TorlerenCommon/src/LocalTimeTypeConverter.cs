/*
 * Type converter that shows a DateTime as a local-time string with seven fractional digits and a
 * "(Local time)" suffix, and that accepts strings back only when a descriptor context is supplied.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Torleren.Common
{
    /// <summary>
    /// This converter converts a DateTime instance into its local time zone string representation.
    /// </summary>
    /// <remarks>It declares the DateTime instance to be local rather than UTC.</remarks>
    public class LocalTimeTypeConverter : TypeConverter
    {
        private const string timestampFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // A null context makes this return false, so ConvertFrom rejects even string input
            // when called without a context.
            return sourceType == typeof(string) && context != null;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value == null || !CanConvertFrom(context, value.GetType()))
            {
                throw GetConvertFromException(value);
            }

            // The accepted string is returned as is; no DateTime is parsed from it.
            return value;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (!CanConvertTo(context, destinationType))
            {
                throw GetConvertToException(value, destinationType);
            }

            string result = null;
            if (value != null) {
                // A value that is not a boxed DateTime makes this unboxing cast throw
                // InvalidCastException.
                DateTime datetime = (DateTime) value;
                // ToLocalTime treats Unspecified kind as UTC, so 12:00 with Unspecified kind in a
                // UTC+2 zone is shown as 14:00:00.0000000 (Local time).
                result = string.Format("{0} (Local time)", datetime.ToLocalTime().ToString(timestampFormat));
            }
            // A null value gives null rather than an empty string.
            return result;
        }

    }
}
