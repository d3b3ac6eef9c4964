using System;
using Torleren.Common.Globalization;

namespace Torleren.Common
{
    /// <summary>
    /// Visualization Options.
    /// </summary>
    public sealed class VisualizationOptions: DictionaryOptionsSection
    {
        #region Fields

        /// <summary>
        /// The section name and keys are the stored identifiers. Renaming any of them loses values
        /// already saved under the old name.
        /// </summary>
        private const string sectionName = "visualization";
        private const string timeZoneDisplayOptionName = "TimeZoneDisplayOption";
        private const string timeZoneIdOptionName = "TimeZoneId";
        private const string showAdvancedFeaturesOptionName = "ShowAdvancedFeaturesOption";

        #endregion
        
        #region Constructors        

        /// <summary>
        /// Initializes a new instance of a <see cref="VisualizationOptions"/> class. 
        /// This constructor is invoked from the <see cref="OptionsManager"/> class.
        /// </summary>
        /// <param name="manager">The options manager.</param>
        public VisualizationOptions(OptionsManager manager)
            : base(manager, sectionName)        
		{ }
		
		#endregion
                
        #region Public Properties

        /// <summary>
        /// Gets the options pane.
        /// </summary>
        public override  OptionsPane OptionsPane
        {
            // Each access creates a new pane over this options instance.
            get { return new VisualizationOptionsPane(this); }
        }

        /// <summary>
        /// Gets or sets the time zone display option.
        /// </summary>
        /// <value>The time zone display option.</value>
        public TimeZoneDisplayOption TimeZoneDisplayOption
        {
            get
            {
                string setting = GetValue(timeZoneDisplayOptionName);
                // A missing or empty setting falls back to Local.
                if (String.IsNullOrEmpty(setting))
                {
                    return TimeZoneDisplayOption.Local;
                }
                else
                {
                    // Enum.Parse is case-sensitive here and throws ArgumentException for unknown
                    // text. A numeric string such as "1" also parses, giving Utc.
                    return (TimeZoneDisplayOption)Enum.Parse(
                        typeof(TimeZoneDisplayOption), setting);
                }
            }
            set
            {
                ArgumentCheck.IsEnumDefined((int)value, "value", typeof(TimeZoneDisplayOption));
                // The option is stored by member name, such as "Utc", not by number. The getter
                // parses that name back.
                SetValue(timeZoneDisplayOptionName,
                    Enum.GetName(typeof(TimeZoneDisplayOption), value));
            }
        }

        /// <summary>
        /// Gets or sets the time zone id.
        /// </summary>
        /// <value>The time zone id.</value>
        public string TimeZoneId
        {
            get
            {
                // ?? covers only null, so a stored empty string is returned as it is. The
                // current-zone fallback is never written back to storage.
                return GetValue(timeZoneIdOptionName)
                    ?? TimeZoneInformation.CurrentTimeZone.Id;
            }
            set
            {
                // Empty values are rejected, so the getter's fallback applies only while nothing
                // has been stored.
                ArgumentCheck.IsNotNullOrEmpty(value, "value");
                SetValue(timeZoneIdOptionName, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show advanced features.
        /// </summary>
        /// <value><see langword="true"/> if showing advanced features; otherwise, <see langword="false"/>.</value>
        public bool ShowAdvancedFeatures
        {
            // bool.Parse accepts "True" or "False" in any letter case and throws FormatException
            // on other text. An unset value reads as false.
            get { return bool.Parse(GetValue(showAdvancedFeaturesOptionName) ?? "False"); }
            set { SetValue(showAdvancedFeaturesOptionName, value); }
        }


        /// <summary>
        /// Gets the time zone information.
        /// </summary>
        /// <value>The time zone information.</value>
        public TimeZoneInformation TimeZoneInformation
        {
            // The lookup runs on every access, so it always reflects the current TimeZoneId.
            get { return TimeZoneInformation.FromId(TimeZoneId); }
        }
        
        #endregion
    }
}
