namespace Torleren.Common
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.Xml;

    #endregion

    /// <summary>
    /// Defines the base class for all OptionsSection objects.
    /// </summary>
    /// <seealso cref="OptionsManager"/>
    public abstract class OptionsSection
    {
        /// <summary>
        /// A section holds no XML of its own; all data is read through the manager by section name
        /// on each access.
        /// </summary>
        private readonly OptionsManager manager;
        private readonly string sectionName;

        /// <summary>
        /// Initializes a new instance of the <b>OptionsSection</b> class.
        /// </summary>
        /// <param name="manager">The manager that manages this settings section.</param>
        /// <param name="sectionName">The name of this settings section.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <b>manager</b> is <b>null</b>, 
        /// or when <b>sectionName</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentEmptyStringException">
        /// Thrown when <b>sectionName</b> is empty.
        /// </exception>
        protected OptionsSection (OptionsManager manager, string sectionName)
        {
            if (manager == null)
            {
                throw new ArgumentNullException ("manager");
            }
            if (sectionName == null)
            {
                throw new ArgumentNullException ("sectionName");
            }
            if (sectionName.Length == 0)
            {
                throw new ArgumentEmptyStringException ("sectionName");
            }

            this.manager = manager;
            this.sectionName = sectionName;
        }

        /// <summary>
        /// When overriden in a derived class this property retrieves a reference to the options pane to display
        /// when the containing options have been requested by the user.
        /// </summary>
        /// <value>The options pane to display for this options section.</value>
        public virtual OptionsPane OptionsPane
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the options manager that manages this options section.
        /// </summary>
        /// <value>The settings manager that manages this options section.</value>
        protected OptionsManager Manager
        {
            get { return this.manager; }
        }

        /// <summary>
        /// Gets the XML element node containing the data for this options section.
        /// </summary>
        /// <value>The XML element node containing the data for this options section.</value>
        /// <remarks>
        /// This XML element may not exist, in which case this property will return null.
        /// </remarks>
        protected XmlElement SectionElement
        {
            // Looked up on every access rather than cached, so it reflects the manager's document
            // after any reload; may be null when the section is absent.
            get { return this.manager.GetSection (this.sectionName); }
        }

        /// <summary>
        /// Parses a boolean.
        /// </summary>
        /// <param name="value">The value to be parsed.</param>
        /// <param name="defaultValue">The default value to be returned if the value cannot be parsed.</param>
        /// <returns>The parsed value, or the default value if value is null or could not be parsed.</returns>
        protected bool ParseBoolean (string value, bool defaultValue)
        {
            // Null and unparsable text both yield the default; only FormatException is caught
            // because Boolean.Parse raises nothing else for non-null input.
            if (value != null)
            {
                try
                {
                    return Boolean.Parse (value);
                }
                catch (FormatException)
                {
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Parses a 32-bit signed integer.
        /// </summary>
        /// <param name="value">The value to be parsed.</param>
        /// <param name="defaultValue">The default value to be returned if the value cannot be parsed.</param>
        /// <returns>The parsed value, or the default value if value is null or could not be parsed.</returns>
        protected int ParseInt32 (string value, int defaultValue)
        {
            if (value != null)
            {
                try
                {
                    // Invariant culture keeps stored numbers readable regardless of the user's
                    // regional settings; out-of-range text such as "3000000000" returns the
                    // default instead of throwing.
                    return Int32.Parse (value, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Parses a 64-bit signed integer.
        /// </summary>
        /// <param name="value">The value to be parsed.</param>
        /// <param name="defaultValue">The default value to be returned if the value cannot be parsed.</param>
        /// <returns>The parsed value, or the default value if value is null or could not be parsed.</returns>
        protected long ParseInt64 (string value, long defaultValue)
        {
            if (value != null)
            {
                try
                {
                    // Same rules as ParseInt32 but for the 64-bit range.
                    return Int64.Parse (value, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Parses a single-precision floating-point number.
        /// </summary>
        /// <param name="value">The value to be parsed.</param>
        /// <param name="defaultValue">The default value to be returned if the value cannot be parsed.</param>
        /// <returns>The parsed value, or the default value if value is null or could not be parsed.</returns>
        protected float ParseSingle (string value, float defaultValue)
        {
            if (value != null)
            {
                try
                {
                    // Invariant culture means "1.5" is read as one and a half even where the local
                    // decimal separator is a comma.
                    return Single.Parse (value, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Parses a double-precision floating-point number.
        /// </summary>
        /// <param name="value">The value to be parsed.</param>
        /// <param name="defaultValue">The default value to be returned if the value cannot be parsed.</param>
        /// <returns>The parsed value, or the default value if value is null or could not be parsed.</returns>
        protected double ParseDouble (string value, double defaultValue)
        {
            if (value != null)
            {
                try
                {
                    // Invariant culture fixes the decimal separator to a period; values beyond the
                    // double range return the default.
                    return Double.Parse (value, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Parses a date and time.
        /// </summary>
        /// <param name="value">The value to be parsed.</param>
        /// <param name="defaultValue">The default value to be returned if the value cannot be parsed.</param>
        /// <returns>The parsed value, or the default value if value is null or could not be parsed.</returns>
        protected DateTime ParseDateTime (string value, DateTime defaultValue)
        {
            if (value != null)
            {
                try
                {
                    // Parsed with invariant culture so month and day order does not depend on the
                    // current user's settings.
                    return DateTime.Parse (value, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Parses a time interval.
        /// </summary>
        /// <param name="value">The value to be parsed.</param>
        /// <param name="defaultValue">The default value to be returned if the value cannot be parsed.</param>
        /// <returns>The parsed value, or the default value if value is null or could not be parsed.</returns>
        protected TimeSpan ParseTimeSpan (string value, TimeSpan defaultValue)
        {
            if (value != null)
            {
                try
                {
                    // This overload uses the current culture, unlike the numeric and date parsers
                    // above.
                    return TimeSpan.Parse (value);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            return defaultValue;
        }
    }
}
