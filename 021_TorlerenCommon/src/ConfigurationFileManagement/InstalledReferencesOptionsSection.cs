namespace Torleren.Common.ConfigurationFileManagement
{
    /// <summary>
    /// A section for managing Installed References.
    /// </summary>
    public sealed class InstalledReferencesOptionsSection : ListOptionsSection
    {
        /// <summary>
        /// The section name constant.
        /// </summary>
        public static readonly string SectionName = "installedReferences";
        /// <summary>
        /// The setting element name constant.
        /// </summary>
        public static readonly string SettingElementName = "reference";
        /// <summary>
        /// The value attribute name constant.
        /// </summary>
        public static readonly string ValueAttributeName = "name";

        /// <summary>
        /// Initializes a new instance of the <see cref="InstalledReferencesOptionsSection"/> class.
        /// </summary>
        public InstalledReferencesOptionsSection(OptionsManager manager)
            : base(manager, SectionName, SettingElementName, ValueAttributeName)
        {

        }



        /// <summary>
        /// Gets the names of the installed references.
        /// </summary>
        /// <value>The installed reference names.</value>
        public string[] Names
        {
            get
            {
                // Read from the section on each access. Each entry is the name attribute of one
                // reference element, in the order GetValues returns them.
                return GetValues();
            }
        }
    }
}
