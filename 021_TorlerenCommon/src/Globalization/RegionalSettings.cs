using System;
using System.Globalization;

namespace Torleren.Common.Globalization
{
	/// <summary>
	/// Captures the regional settings of a particular user, namely their <see cref="DisplayFormatInfo"/>
	/// and <see cref="DisplayLanguageInfo"/>. This object is serializable and can thus be transferred
	/// between ends of a remote connection with the regional settings preserved. Two <see
	/// cref="RegionalSettings"/> objects are considered equal with respect to the <see
	/// cref="Object.Equals(Object)"/> method only if both of their underlying <see
	/// cref="DisplayFormatInfo"/> and <see cref="DisplayLanguageInfo"/> objects are respectively equal.
	/// </summary>
	[Serializable]
	public struct RegionalSettings : IFormatProvider
	{
		/// <summary>
		/// A default(RegionalSettings) holds null in both fields, so GetFormat needs a value built
		/// by the constructor.
		/// </summary>
		readonly DisplayFormatInfo displayFormat;
		readonly DisplayLanguageInfo displayLanguage;

		/// <summary>
		/// Initializes a new instance of <see cref="RegionalSettings"/>.
		/// </summary>
		public RegionalSettings(
			DisplayFormatInfo displayFormat,
			DisplayLanguageInfo displayLanguage)
		{
			this.displayFormat = displayFormat;
			this.displayLanguage = displayLanguage;			
		}

		/// <summary>
		/// Gets the display format contribution of these regional settings.
		/// </summary>
		public DisplayFormatInfo DisplayFormat
		{
			get { return displayFormat; }
		}

		/// <summary>
		/// Gets the display language contribution of these regional settings.
		/// </summary>
		public DisplayLanguageInfo DisplayLanguage
		{
			get { return displayLanguage; }
		}

		/// <summary>
		/// Gets the regional settings for the Invariant Locale.
		/// </summary>
		/// <value>The regional settings for the Invariant Locale.</value>
		public static RegionalSettings InvariantRegionalSettings
		{
			get { return invariantRegionalSettings; }
		}

		/// <summary>
		/// Gets the regional settings for the <see cref="CultureInfo.CurrentCulture"/> and <see cref="CultureInfo.CurrentUICulture"/>.
		/// </summary>
		/// <value>The regional settings for the current culture.</value>
		public static RegionalSettings CurrentRegionalSettings
		{
			// A new value is built on each call, so it follows the thread's cultures at the moment
			// of the call rather than when first read.
			get { return new RegionalSettings(DisplayFormatInfo.CurrentDisplayFormat, DisplayLanguageInfo.CurrentDisplayLanguage); }
		}

		/// <summary>
		/// Performs an implicit cast from <see cref="RegionalSettings"/> to <see cref="DisplayLanguageInfo"/>.
		/// </summary>
		/// <param name="regionalSettings">The regional settings to be converted.</param>
		/// <returns>The display language information for <paramref name="regionalSettings"/>.</returns>
		public static implicit operator DisplayLanguageInfo(RegionalSettings regionalSettings)
		{
			// Only the language part converts implicitly. The format part is reached through
			// DisplayFormat or GetFormat.
			return regionalSettings.DisplayLanguage;
		}

		#region IFormatProvider Members

		/// <summary>
		/// Formatting is delegated wholly to the display format. The display language plays no part
		/// here.
		/// </summary>
		public object GetFormat(Type formatType)
		{
			return displayFormat.GetFormat(formatType);
		}

		#endregion

		/// <summary>
		/// Initialized once for the type and shared by every caller.
		/// </summary>
		static readonly RegionalSettings invariantRegionalSettings = new RegionalSettings(DisplayFormatInfo.InvariantDisplayFormat, DisplayLanguageInfo.InvariantDisplayLanguage);
	}
}
