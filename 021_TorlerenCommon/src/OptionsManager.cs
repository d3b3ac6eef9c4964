using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Torleren.Common
{
	/// <summary>
	/// Encapsulates an options file, containing various distinct sections of named persisted settings contained in XML format.
	/// </summary>
	/// <remarks>
	/// This class can be used to manage settings persisted under a specified directory location which exist as distinct
	/// sections declared in XML format.  The structure of the XML file is arbitrary; however, a group of settings can be
	/// segregated into their own sections, and each of these sections can be accessed independently.
	/// </remarks>
	public class OptionsManager
	{
		#region Local constants

		/// <summary>
		/// The name of the XML attribute used to store the platform version number on an options file.
		/// </summary>
		private const string platformVersionAttributeName = "platformVersion";
		
		/// <summary>
		/// The name of the XML document element in options files.
		/// </summary>
		private const string documentElementName = "configuration";

		#endregion

		#region Local variables

		/// <summary>
		/// Represents a reference to the <see cref="XmlDocument"/> persisting the options.
		/// </summary>
		private XmlDocument optionsDocument;

		/// <summary>
		/// Local backing store for the path of the options file.
		/// </summary>
		readonly string optionsFilePath;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs an instance of the <see cref="OptionsManager"/> class to manage options from a file.
		/// </summary>
		/// <param name="optionFileName">The name of the options file to manage.  If set to <see langword="null"/>, the instance will
		/// not be bound to a options file; naturally this will affect the behaviour of <see cref="SaveSettings"/>.</param>
		/// <param name="optionsType">Indicates the directory location where the options file is located.</param>
		/// <remarks>
		/// Settings stored using the new instance's <see cref="SaveSettings"/> method will be stored in the directory specified by <paramref name="optionsType"/>.
		/// If <paramref name="optionFileName"/> refers to an existing file in the specified directory, the file will be immediately opened (and the options read).
		/// </remarks>
		/// <example>
		/// Example options file:
		/// <code>
		///	&lt;?xml version="1.0" encoding="utf-8" ?&gt;
		///	&lt;configuration&gt;
		///		&lt;MySection&gt;
		///			&lt;setting key="MyKey1"&gt;MyValue1&lt;/setting&gt;
		///			&lt;setting key="MyKey2"&gt;MyValue2&lt;/setting&gt;
		///			&lt;setting key="MyKey3"&gt;MyValue3&lt;/setting&gt;
		///		&lt;/MySection>
		///	&lt;/configuration&gt;
		/// </code>
		/// </example>
		public OptionsManager(string optionFileName, OptionsType optionsType)
		{
            // A value cast from an integer outside the enum would leave directoryName null.
            if (!Enum.IsDefined(typeof(OptionsType), optionsType))
                throw new InvalidEnumArgumentException("The specified OptionsType was invalid.");
            
            string directoryName = null;
			switch (optionsType)
			{
				case OptionsType.AllUsers:
					directoryName = VelleliaEnvironment.AllUsersApplicationData;
					break;
				case OptionsType.User:
					directoryName = VelleliaEnvironment.UserApplicationData;
					break;
				case OptionsType.Application:
					directoryName = VelleliaEnvironment.ApplicationBase;
					break;
			}
			// A null or empty file name leaves the path unset, giving an in-memory options set
			// that SaveSettings never writes.
			if (!String.IsNullOrEmpty(optionFileName))
				optionsFilePath = Path.Combine(directoryName, optionFileName);
            
            // Loading in the constructor makes the document never null after construction, even if
            // the file is missing or unreadable.
            this.LoadSettings();
		}

		#endregion

		#region Public properties

        /// <summary>
        /// Gets the version of this options file as specified in the XML markup.
        /// </summary>
        public Version Version
        {
            get
            {
                // A file whose root lacks the attribute, or has text that does not parse as a
                // version, yields null instead of throwing.
                XmlAttribute platformVersion = this.optionsDocument.DocumentElement.Attributes[platformVersionAttributeName];
                if (platformVersion != null && platformVersion.Value != null)
                {
                    try
                    {
                        return new Version(platformVersion.Value);
                    }
                    catch (ArgumentException) { }
                    catch (FormatException) { }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the version of the currently running assembly.
        /// </summary>
        private static Version AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the <see cref="XmlElement"/> representing the specified options section from the options file.
		/// </summary>
		/// <param name="sectionName">The name of the options section being requested.</param>
		/// <returns>An <see cref="XmlElement"/> representing the specified options file section.</returns>
		/// <remarks>
		/// If the specified section does not exist, a new section element is created and returned.
		/// </remarks>
		public XmlElement GetSection(string sectionName)
		{
			if (sectionName == null)
				throw new ArgumentNullException("sectionName");
			if (sectionName.Length == 0)
				throw new ArgumentEmptyStringException("sectionName");

			// The "//" prefix searches at any depth, so a nested element of the same name can be
			// returned as the section.
			XmlElement existingSection = (XmlElement)this.optionsDocument.DocumentElement.SelectSingleNode("//" + sectionName);
			if (existingSection != null)
				return existingSection;
			else
				return this.createNewSection(sectionName);
		}

        /// <summary>
        /// Opens the options file and loads its settings values into memory for the application to read.
        /// </summary>
        public void LoadSettings()
        {
            // Clearing first ensures a failed load ends in a new empty document rather than the
            // previous one.
            this.optionsDocument = null;

            if (!String.IsNullOrEmpty(this.optionsFilePath))
            {
                try
                {
                    if (File.Exists(this.optionsFilePath))
                    {
                        XmlDocument document = new XmlDocument();
                        // A null resolver stops external entities and DTDs referenced by the file
                        // from being fetched while loading.
                        document.XmlResolver = null;
                        document.Load(this.optionsFilePath);
                        this.optionsDocument = document;
                    }
                }
                catch (Exception exception)
                {
                    // A load failure is only traced; the caller continues with an empty document.
                    string traceMessage = Diagnostics.SafeStringFormat("Failed to load options from '{0}'.", this.optionsFilePath);
                    Trace.Write(new ExceptionDiagnosticMessage(exception, traceMessage));
                }
            }

            if (this.optionsDocument == null)
            {
                // The fresh document records the running assembly's version, which the Version
                // property then reports.
                this.optionsDocument = new XmlDocument();
                XmlElement configurationElement = this.optionsDocument.CreateElement(documentElementName);
                configurationElement.SetAttribute(platformVersionAttributeName, OptionsManager.AssemblyVersion.ToString());
                this.optionsDocument.AppendChild(configurationElement);
            }
        }

        /// <summary>
        /// Saves the options file to disk.
        /// </summary>
        /// <remarks>
        /// To avoid stomping over configuration that may have been changed externally, always call <see cref="LoadSettings"/>
        /// before making a change to options and calling this method.
        /// </remarks>
        public void SaveSettings()
        {
            if (String.IsNullOrEmpty(this.optionsFilePath))   // Memory-based options file; not persisted.
                return;

            try
            {
                string directoryName = Path.GetDirectoryName(this.optionsFilePath);
                // The directory is created on demand so the first save of a per-user file
                // succeeds.
                if (!String.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                    Directory.CreateDirectory(directoryName);

                this.optionsDocument.Save(this.optionsFilePath);
            }
            catch (Exception exception)
            {
                // Save failures are traced and swallowed, so callers are not told when a change
                // was not persisted.
                string traceMessage = Diagnostics.SafeStringFormat("Failed to save options to '{0}'.", this.optionsFilePath);
                Trace.Write(new ExceptionDiagnosticMessage(exception, traceMessage));
            }
        }

		#endregion

		/// <summary>
		/// Creates a new <see cref="XmlElement"/> for the specified section, and adds it to this options file.
		/// </summary>
		/// <param name="sectionName">The name of the new options section.</param>
		/// <returns>An <see cref="XmlElement"/> representing a new options file section.</returns>
		/// <remarks>
		/// This method will <b>not</b> persist any settings to the options file; call the <see cref="SaveSettings"/> method for that.
		/// </remarks>
		private XmlElement createNewSection(string sectionName)
		{
			XmlElement configurationSection = this.optionsDocument.CreateElement(sectionName);
			// New sections are added directly under the root but only reach disk on the next
			// SaveSettings.
			this.optionsDocument.DocumentElement.AppendChild(configurationSection);
			return configurationSection;
		}
	}
}
