using System;
using Torleren.Common.Globalization;

namespace Torleren.Common
{
	/// <summary>
	/// Extend the Convert class to enable specific conversions.
	/// </summary>
	public static class ConvertHelper
	{
		#region Constants

		// The boolean 1
		private const string one = "1";

		// The boolean 0
		private const string zero = "0";

		#endregion

		#region Methods

		/// <summary>
		/// Converts a value to a string suitable for storage as an entry in a configuration file.
		/// </summary>
		/// <param name="value">
		/// The value to be converted.
		/// </param>
		/// <returns>
		/// <see cref="DBNull.Value"/> if the value cannot or should not be saved to a configuration file, otherwise a string
		/// representing the value.
		/// </returns>
		public static object ConvertValueForStorage(object value)
		{
			// DBNull.Value stands for "nothing to save" and is returned for null, DBNull,
			// DateTime.MinValue, NaN and infinities.
			object convertedValue = DBNull.Value;

			if (value != null && value != DBNull.Value)
			{
				Type valueType = value.GetType();

				// dates are saved using a watered-down version of their XML serialization
				if (valueType == typeof(DateTime))
				{
					if ((DateTime)value != DateTime.MinValue)
					{
						// The "s" sortable pattern drops the fraction of a second and the kind.
						// For example, 2:05:09.750 PM on 3 July 2010 becomes
						// "2010-07-03T14:05:09".
						convertedValue = ((DateTime)value).ToString("s", DisplayFormatInfo.InvariantDisplayFormat);
					}
				}

				// booleans are saved as 1 or 0
				else if (valueType == typeof(Boolean))
				{
					// These are the same "1" and "0" strings that ToBoolean maps back first.
					convertedValue = ((Boolean)value ? one : zero);
				}

				// doubles are only saved if they are not NaN or Infinities
				else if (valueType == typeof(Double))
				{
					Double doubleValue = Convert.ToDouble(value);
					if (!Double.IsNaN(doubleValue) && !Double.IsInfinity(doubleValue))
					{
						convertedValue = Convert.ToString(value, DisplayFormatInfo.InvariantDisplayFormat);
					}
				}

				// floats are only saved if they are not NaN or Infinities
				else if (valueType == typeof(Single))
				{
					Single singleValue = Convert.ToSingle(value);
					if (!Single.IsNaN(singleValue) && !Single.IsInfinity(singleValue))
					{
						convertedValue = Convert.ToString(value, DisplayFormatInfo.InvariantDisplayFormat);
					}
				}

				// anything else is saved much like it would be to an array
				else
				{
					// Invariant formatting means the stored text does not depend on the current
					// user's culture.
					convertedValue = Convert.ToString(value, DisplayFormatInfo.InvariantDisplayFormat);
				}
			}

			return convertedValue;
		}

		/// <summary>
		/// Performs a type conversion on a specified value. Added support for converting TimeSpan to/from String.
		/// </summary>
		public static object ChangeType(object value, Type type, IFormatProvider formatProvider)
		{
			if (value == null)
			{
				return null;
			}

			// Convert.ChangeType does not handle TimeSpan, so it is converted by hand in both
			// directions. The format provider is not used for TimeSpan.
			if (value.GetType() == typeof(String) && type == typeof(TimeSpan))
			{
				return TimeSpan.Parse((string) value);
			}

			if (value.GetType() == typeof(TimeSpan) && type == typeof(String))
			{
				// This produces the constant "c" form, for example "01:30:00", which
				// TimeSpan.Parse reads back.
				return ((TimeSpan) value).ToString();
			}

			return Convert.ChangeType(value, type, formatProvider);
		}

		/// <summary>
		/// Converts the value of a specified object to an equivalent object of a specified <see cref="TypeCode"/>,
		/// using specified culture-specific formatting information.
		/// </summary>
		public static object ChangeType(object value, TypeCode typeCode, IFormatProvider formatProvider)
		{
			if (value != null)
			{
				return Convert.ChangeType(value, typeCode, formatProvider);
			}

			return null;
		}

		/// <summary>
		/// Converts from one <see cref="Enum"/> type to another. e.g. ConvertTo&lt;Enum, int&gt;(myEnum)
		/// </summary>
		/// <typeparam name="TSource">A enum type.</typeparam>
		/// <typeparam name="TDestination">Another enum type to convert to.</typeparam>
		/// <param name="value">An instance of an enum.</param>
		/// <returns>An enum of another type.</returns>
		public static TDestination ChangeType<TSource, TDestination>(TSource value)
		{
			// Convert the value to its name string, then convert to the instance of the destination enum type
			string stringValue = EnumToString<TSource>(value);

			// The conversion goes by member name, not by number, so both enums need a member with
			// the same name. Enum.Parse throws when there is no match.
			return EnumFromString<TDestination>(stringValue);
		}

		/// <summary>
		/// Converts an instance of an Enum to a string.
		/// <remarks>
		/// e.g. ProtectPolicy x = ProtectPolicy.Unprotectable;
		///      string valueString = x.ToString();
		/// </remarks>
		/// </summary>
		/// <typeparam name="TSource">An Enum type.</typeparam>
		/// <param name="value">An instance of the enum.</param>
		/// <returns>The enum value as a string.</returns>
		public static string EnumToString<TSource>(TSource value)
		{
			ArgumentCheck.IsTrue(typeof(TSource).IsEnum, "value", "The source type of '{0}' is not an Enum.", typeof(TSource));
			// Enum.GetName returns null for a value that has no named member.
			return Enum.GetName(typeof(TSource), value);
		}

		/// <summary>
		/// Converts a string into the specified Enum type. Case-insensitive.
		/// <remarks>
		/// e.g. ProtectPolicy p = (ProtectPolicy)Convert.EnumFromString&lt;ProtectPolicy&gt;("Unprotectable");
		/// </remarks>
		/// </summary>
		/// <typeparam name="TDestination">An Enum type.</typeparam>
		/// <param name="stringValue">A string containing the name of the enum to return.</param>
		/// <returns>The enum.</returns>
		public static TDestination EnumFromString<TDestination>(string stringValue)
		{
			ArgumentCheck.IsTrue(
				typeof(TDestination).IsEnum,
				"value", "The destination type of '{0}' is not an Enum.",
				typeof(TDestination));

			// Matching is case-insensitive. Enum.Parse also accepts numeric strings and
			// comma-separated flag names.
			return (TDestination)Enum.Parse(typeof(TDestination), stringValue, true);
		}

		/// <summary>
		/// Converts a value to <see cref="Boolean"/> using a specified culture-specific format information object. This
		/// method allows you to use culture-specific format data to override the default behavior.</summary>
		/// <param name="value">A value to convert or <see langword="null"/> (<see langword="Nothing"/> in Visual Basic)
		/// to return <see langword="false"/>.</param>
		/// <param name="formatProvider">An object that supplies culture-specific format information.</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="value"/> equals "1", <see langword="false"/> if
		/// <paramref name="value"/> equals "0", <see langword="false"/> if <paramref name="value"/> is <b>null</b> or an
		/// attempt to convert it fails, or the result of calling
		/// <see cref="!:System.Convert.ToBoolean(object,IFormatProvider)"/>.
		/// </returns>
		public static bool ToBoolean(object value, IFormatProvider formatProvider)
		{
			// Object.Equals only matches a string here. The integer 1 goes on to
			// Convert.ToBoolean, which gives true for any nonzero number.
			if (Object.Equals(value, one))
			{
				return true;
			}
			else if (Object.Equals(value, zero))
			{
				return false;
			}
			else
			{
				// Any conversion failure, such as "yes" or an unconvertible type, is swallowed and
				// gives false instead of an error.
				try
				{
					return Convert.ToBoolean(value, formatProvider);
				}
				catch
				{
					return false;
				}
			}
		}

		#endregion
	}
}
