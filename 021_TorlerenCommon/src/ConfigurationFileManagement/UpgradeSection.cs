using System.Xml.Serialization;
using System.Xml.XPath;
using System.Windows.Forms;
using Torleren.Common;
using Torleren.Common.ConfigurationFileManagement;

namespace Torleren.Common.ConfigurationFileManagement
{
	/// <summary>
	/// Defines the upgrade section of the application config.
	/// </summary>
	public sealed class UpgradeSection : DictionaryOptionsSection
	{
		private const string legacyCultureKeyName = "LegacyCulture";
		
		/// <summary>
		/// Gets the default value for LegacyCulture setting.
		/// </summary>
        public static readonly string DefaultLegacyCulture = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="UpgradeSection"/> class.
		/// </summary>
		/// <param name="applicationConfig">The application config.</param>
        public UpgradeSection(ApplicationConfig applicationConfig)
            : base(applicationConfig,
                "upgrade",
                "add",
                "key",
                "value")
        {
        }

        /// <summary>
        /// Gets or sets the type of the Legacy culture.
        /// </summary>
        /// <value>The type of the Legacy culture.</value>
        public string LegacyCulture
        {
            get
            {
                // Falls back to the default when the key is absent from the "upgrade" section.
                return this.GetValue(legacyCultureKeyName, UpgradeSection.DefaultLegacyCulture);
            }

            set
            {
				// Null or empty values are rejected.
				ArgumentCheck.IsNotNullOrEmpty(value, "value");

                this.SetValue(legacyCultureKeyName, value);
            }
        }
	}
}
