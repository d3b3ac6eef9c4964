namespace Torleren.Common.Globalization
{
    using System;
    using System.Configuration;
    using System.Globalization;
    using System.Threading;

    /// <summary>
    /// Provides access to the current regional setting and supports the ability to override the
    /// culture settings via the application configuration file
    /// </summary>
    public sealed class Culture
    {
        /// <summary>
        /// Name of the field in the app-settings to use to override UI culture
        /// </summary>
        private const string overrideUICultureFieldName = "UICultureOverride";

        /// <summary>
        /// The secret singleton instance...shhhh
        /// </summary>
        private static Culture instance = new Culture();

        /// <summary>
        /// The culture override value
        /// </summary>
        private CultureInfo overrideCultureInfo;

        /// <summary>
        /// Whether to override UI culture and the override culture specified
        /// </summary>
        private static bool enableOverride = true;

        /// <summary>
        /// The culture info to use when overriding UI culture
        /// </summary>
        private CultureInfo overrideUICultureInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="Culture"/> class.
        /// </summary>
        private Culture()
        {
            // Runs once, from the static field initializer, so the config override is read a
            // single time per AppDomain; later config edits are not seen.
            AppSettingsReader appReader = new AppSettingsReader();

            try
            {
                // GetValue throws InvalidOperationException when the key is absent, which the
                // catch below treats as "no override".
                string overrideUICultureName = (string)appReader.GetValue(overrideUICultureFieldName, typeof(string));

                // Blank or whitespace-only values mean no override. An unknown culture name throws
                // a culture exception, which is not caught here and fails type initialization.
                if (overrideUICultureName.Trim().Length > 0)
                {
                    overrideUICultureInfo = new CultureInfo(overrideUICultureName);
                }
            }
            catch (InvalidOperationException)
            {
                // Only the UI override comes from config; the non-UI override stays null until
                // CultureOverride is set in code.
                overrideUICultureInfo = null;
            }
        }

        /// <summary>
        /// Gets the single instance of regional properties 
        /// </summary>
        public static Culture Instance
        {
            get 
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the culture info to use for UI when overriding the runtime settings - system will
        /// default back to Invariant culture if this value is not set
        /// </summary>
        public CultureInfo UICultureOverride
        {
            get
            {
                return overrideUICultureInfo;
            }

            set
            {
                overrideUICultureInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets the culture info to use for non-UI culture values if you want 
        /// Vellelia to override the culture settings (defaults to Invariant culture if not set)
        /// </summary>
        public CultureInfo CultureOverride
        {
            get
            {
                return overrideCultureInfo;
            }

            set
            {
                overrideCultureInfo = value;
            }
        }

        /// <summary>
        /// Gets the current UI culture
        /// </summary>
        public CultureInfo CurrentUICulture
        {
            get
            {
                // With no override set, this falls back to the calling thread's UI culture, so the
                // result can differ per thread.
                if (enableOverride && overrideUICultureInfo != null)
                {
                    return overrideUICultureInfo;
                }

                return Thread.CurrentThread.CurrentUICulture;
            }
        }

        /// <summary>
        /// Gets the current culture
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get
            {
                if (enableOverride && overrideCultureInfo != null)
                {
                    return overrideCultureInfo;
                }

                return Thread.CurrentThread.CurrentCulture;
            }
        }

        /// <summary>
        /// Gets the current display format
        /// </summary>
        public DisplayFormatInfo CurrentDisplayFormat
        {
            get
            {
                // Builds a new object on every call, so a change to the override or the thread
                // culture is reflected at once.
                return new DisplayFormatInfo(this.CurrentCulture);
            }
        }

        /// <summary>
        /// Gets the current display language
        /// </summary>
        public DisplayLanguageInfo CurrentDisplayLanguage
        {
            get
            {
                return new DisplayLanguageInfo(this.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets the current regional settings
        /// </summary>
        public RegionalSettings CurrentRegionalSettings
        {
            get
            {
                return new RegionalSettings(this.CurrentDisplayFormat, this.CurrentDisplayLanguage);
            }
        }
    }
}
