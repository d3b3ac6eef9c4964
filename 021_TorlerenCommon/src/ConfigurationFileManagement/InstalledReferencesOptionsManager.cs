namespace Torleren.Common.ConfigurationFileManagement
{
	/// <summary>
	/// Supports queries on installed references within a specified options file.
	/// </summary>
	public sealed class InstalledReferencesOptionsManager : OptionsManager
	{
		/// <summary>
		/// Encapsulates installed references in options sections.
		/// </summary>
		private InstalledReferencesOptionsSection installedReferences;

		/// <summary>
		/// Constructs an instance of the <see cref="InstalledReferencesOptionsManager"/> class, binding the specified
		/// options file located in the application directory.
		/// </summary>
		/// <param name="configFileName">The name of the options file to be managed.</param>
		/// <remarks>
		/// The <paramref name="configFileName"/> parameter must specify a valid options file located within the
		/// application directory.
		/// </remarks>
		public InstalledReferencesOptionsManager(string configFileName)
			: base(configFileName, OptionsType.Application)
		{
			// The section is built after the base constructor has loaded the file, so it reads the
			// loaded document.
			this.installedReferences = new InstalledReferencesOptionsSection(this);
		}

		/// <summary>
		/// Gets an <see cref="InstalledReferencesOptionsSection"/> object which supports querying the installed references
		/// stored in the options file managed by this <see cref="InstalledReferencesOptionsManager"/>
		/// instance.
		/// </summary>
		public InstalledReferencesOptionsSection InstalledReferences
		{
			get { return installedReferences; }
		}
	}
}
