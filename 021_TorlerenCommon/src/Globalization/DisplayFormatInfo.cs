using System;
using System.Globalization;

namespace Torleren.Common.Globalization
{
    /// <summary>
    /// Represents the current plugin proxy display culture.
    /// </summary>
    [Serializable]
    public class DisplayFormatInfo : IFormatProvider
    {
        /// <summary>
        /// Shared instance used for file names, parsing and messages, so persisted names do not
        /// depend on the machine culture.
        /// </summary>
        private static readonly DisplayFormatInfo invariantDisplayFormat =
            new DisplayFormatInfo(CultureInfo.InvariantCulture);
        private readonly IFormatProvider formatProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayFormatInfo"/> class based on the specified object.
        /// </summary>
        /// <param name="formatProvider">The object containing culture information.</param>
        public DisplayFormatInfo(IFormatProvider formatProvider)
        {
            ArgumentCheck.IsNotNull(formatProvider, "formatProvider");

            this.formatProvider = formatProvider;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayFormatInfo"/> class based on the specified culture.
        /// </summary>
        /// <param name="culture">The object containing culture information.</param>
        public DisplayFormatInfo(string culture)
        {
            ArgumentCheck.IsNotNull(culture, "uiCulture");
            formatProvider = CultureInfo.CreateSpecificCulture(culture);
        }

        /// <summary>
        /// Gets the <see cref="System.IFormatProvider"/> object associated with this <see cref="DisplayFormatInfo"/>.
        /// </summary>
        public IFormatProvider FormatProvider
        {
            get
            {
                return formatProvider;
            }
        }

        /// <summary>
        /// Gets the default display format information. This field is read-only.
        /// </summary>
        /// <value>The default display format information.</value>
        public static DisplayFormatInfo InvariantDisplayFormat
        {
            get { return invariantDisplayFormat; }
        }

        /// <summary>
        /// Gets the current display format info.
        /// </summary>
        /// <value>The current DisplayFormatInfo.</value>
        public static DisplayFormatInfo CurrentDisplayFormat
        {
            get
            {
                return new DisplayFormatInfo(CultureInfo.CurrentCulture);
            }
        }

        #region IFormatProvider Members

        /// <summary>
        /// Returns an object that provides formatting services for the specified type.
        /// </summary>
        /// <param name="formatType">An object that specifies the type of format object to return. </param>
        /// <returns>An instance of the object specified by formatType, if the <see cref="DisplayFormatInfo"/> objects <see cref="FormatProvider"/> can return that type; otherwise, null.</returns>
        public object GetFormat(Type formatType)
        {
            return formatProvider.GetFormat(formatType); 
        }

        #endregion
    }
}
