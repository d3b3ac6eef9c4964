using System;
using Torleren.Common;

namespace Torleren.Vellelia.General.Common.Helper
{
	/// <summary>
	/// Types of values: a nullable value type stands for its underlying type.
	/// </summary>
	public static class TypeHelper
	{
		/// <summary>
		/// Gets the type of the values: the underlying type of a nullable type, else the type itself.
		/// </summary>
		public static Type GetType(Type type)
		{
			return Nullable.GetUnderlyingType(type) ?? type;
		}
	}

	/// <summary>
	/// Date and time values as they travel to and from the web services.
	/// </summary>
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Formats the date and time as yyyy-MM-ddTHH:mm:ssZ (a local time is first converted to UTC).
		/// </summary>
		public static string ToIso8601String(this DateTime dateTime)
		{
			return DateTimeHelper.ToIso8601String(dateTime);
		}
	}

	/// <summary>
	/// Values given as text.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Converts the text to a value of the type, read with the format provider.
		/// </summary>
		public static object ChangeType(this string value, Type type, IFormatProvider formatProvider)
		{
			return ConvertHelper.ChangeType(value, type, formatProvider);
		}
	}
}
