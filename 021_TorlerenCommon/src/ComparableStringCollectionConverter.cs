using System;
using System.ComponentModel;
using System.Globalization;

namespace Torleren.Common
{
	/// <summary>
	/// Converts a <see cref="ComparableStringCollection"/> to and from a comma-separated string.
	/// </summary>
	/// <remarks>
	/// Ampersands and separators within items are encoded so that they survive the round trip.
	/// </remarks>
	public class ComparableStringCollectionConverter : TypeConverter
	{
		#region Constants

		/// <summary>
		/// Character encodings...
		/// </summary>
		const string ampersandEncoding = "&amp";
		/// <summary>
		/// Both encodings start with an ampersand, and ampersands are encoded first, so
		/// "&amp;comma" typed by a user becomes "&amp;ampcomma" and decodes back unchanged.
		/// </summary>
		const string commaEncoding = "&comma";

		public static readonly char Separator = ',';
		#endregion

		#region Public Methods

		/// <summary>
		/// Returns whether a value of the given type can be converted to a collection.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;

			return base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Returns whether a collection can be converted to the given type.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
				return true;

			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Converts a separated string to a <see cref="ComparableStringCollection"/>.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value == null)
				return null;

			string value_string;

			if ((value_string = value as string) != null)
			{
				ComparableStringCollection result = new ComparableStringCollection();

				// An empty string gives an empty collection, and ConvertTo gives an empty string
				// for an empty collection, so the two round-trip.
				if (value_string.Length > 0)
				{
					// Splitting on the raw separator is safe because encode has replaced every
					// comma inside an item.
					string[] components = value_string.Split(Separator);

					for(int i=0; i < components.Length; i++)
					{
						result.Add(decode(components[i]));
					}
				}

				return result;
			}

			return base.ConvertFrom(context, culture, value);
		}
    
		/// <summary>
		/// Converts a <see cref="ComparableStringCollection"/> to a separated string.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Null converts to null rather than to an empty string.
			if (value == null)
				return null;

			if (!(value is ComparableStringCollection))
				throw new ArgumentException(String.Format("A {0} was specified where a {1} was expected.", value.GetType().FullName, typeof(ComparableStringCollection).FullName), "value");

			if (destinationType == typeof(string))
			{
				ComparableStringCollection comp_string = (ComparableStringCollection)value;

				if (comp_string.Count > 0)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder(encode(comp_string[0]));
					
					for(int i=1;i<comp_string.Count;i++)
					{
						sb.Append(Separator);
						sb.Append(encode(comp_string[i]));
					}

					return sb.ToString();
				}

				return String.Empty;
			}
			
			return base.ConvertTo(context, culture, value, destinationType);
		}

		#endregion

		#region Private Methods

		private string encode(string rawString)
		{
			// The order matters: ampersands must be encoded before commas, otherwise the ampersand
			// in the comma encoding would be encoded too.
			return rawString.Replace("&",ampersandEncoding).Replace(Separator.ToString(), commaEncoding);
		}

		private string decode(string encodedString)
		{
			// Decoding reverses encode, commas first then ampersands, so "&ampcomma" decodes to
			// "&comma" and not to ",".
			return encodedString.Replace(commaEncoding, Separator.ToString()).Replace(ampersandEncoding,"&");
		}

		#endregion
	}
}
