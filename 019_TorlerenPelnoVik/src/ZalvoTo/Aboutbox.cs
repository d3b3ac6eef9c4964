using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Collections;
using Microsoft.Win32;
using Torleren.PelnoVik.ZalvoToXML;

namespace Torleren.PelnoVik.ZalvoTo
{
    /// <summary>
    /// This class reads and validates the About Box parameters.
    /// </summary>
    class Aboutbox
    {
        /// <summary>
        /// Static, so every instance shares one file path and each construction overwrites it.
        /// </summary>
        private static String _xml;
        /// <summary>
        /// The set-get method that retieves the XML file name from the 
        /// variable _xml
        /// </summary>
        public static String Xml
        {
            get
            {
                return _xml;
            }
            set
            {
                _xml = value;
            }
        }

        private String _caption;
        private String _urlLink;
        private String _iconLoc;
        private String _brandLogoLoc;
        private Dictionary<String, TermFileInfo> _eulas;
        private Dictionary<String, TermFileInfo> _countrySpecificClauses;
        /// <summary>
        /// Static and shared by every instance. Each constructor sets it to true, and any schema or
        /// validation event clears it. It therefore reflects only the most recent construction.
        /// </summary>
        public static bool _validFlag;
        private static String _schema;
        /// <summary>
        /// The set-get method that retieves the XML Schema file name from the 
        /// variable _schema
        /// </summary>
        public static String Schema
        {
            get
            {
                return _schema;
            }
            set
            {
                _schema = value;
            }
        }
        /// <summary>
        /// The set-get method that retieves the path of the Icon from the 
        /// variable _iconLoc
        /// </summary>
        public String IconLoc
        {
            get
            {
                return _iconLoc;
            }
            set
            {
                _iconLoc = value;
            }
        }

        private ArrayList _installedOptions;

        /// <summary>
        /// The set-get method that retieves the EULAs from the 
        /// variable _eulas
        /// </summary>
        public Dictionary<String, TermFileInfo> Eulas
        {
            get
            {
                return _eulas;
            }
            set
            {
                _eulas = value;
            }
        }
        /// <summary>
        /// The set-get method that retieves the country specific clauses from the 
        /// variable _countrySpecificClauses
        /// </summary>
        public Dictionary<String, TermFileInfo> CountrySpecificClauses
        {
            get
            {
                return _countrySpecificClauses;
            }
            set
            {
                _countrySpecificClauses = value;
            }
        }
        /// <summary>
        /// The set-get method that retieves the XML options.
        /// </summary>
        public ArrayList InstalledOptions
        {
            get
            {
                return _installedOptions;
            }
            set
            {
                _installedOptions = value;
            }
        }

        /// <summary>
        /// The set-get method that retieves the caption from the 
        /// variable _caption
        /// </summary>
        public String Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
            }
        }
        /// <summary>
        /// The set-get method that retieves the URL link from the 
        /// variable _urlLink
        /// </summary>
        public String UrlLink
        {
            get
            {
                return _urlLink;
            }
            set
            {
                _urlLink = value;
            }
        }
        /// <summary>
        /// The set-get method that retieves the Brand Logo from the 
        /// variable _brandLogoLoc
        /// </summary>
        public String BrandLogoLoc
        {
            get
            {
                return _brandLogoLoc;
            }
            set
            {
                _brandLogoLoc = value;
            }
        }
        /// <summary>
        /// This function checcks if it is valid xml and assigns the values of the 
        /// XML in to variables.
        /// </summary>
        /// <param name="xml">The path of the XML file</param>
        /// <param name="schema">The resource name of the schema</param>
        public Aboutbox(String xml, String schema)
        {
            _xml = xml;
            _schema = schema;

            // This must be set before any validation, because the callback can only clear it and
            // never sets it back to true.
            _validFlag = true;

            XmlSchemaSet schemaSet = new XmlSchemaSet();
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The schema is looked up by manifest resource name, and the lookup returns null when
            // no embedded resource has that exact name.
            Stream stream = assembly.GetManifestResourceStream(schema);

            //load schema from our resource and validate xml against it 
            XmlSchema xmlSchema = XmlSchema.Read(stream, ValidationCallBack);
            schemaSet.Add(xmlSchema);
            // Problems found while compiling the schema set also clear the valid flag.
            schemaSet.ValidationEventHandler += ValidationCallBack;
            schemaSet.Compile();

            XmlReaderSettings xmlsettings = new XmlReaderSettings();
            xmlsettings.ValidationType = ValidationType.Schema;
            xmlsettings.Schemas = schemaSet;
            // With a handler attached, schema violations are reported here instead of being
            // thrown, so deserialization carries on over invalid content. Callers must check the
            // valid flag.
            xmlsettings.ValidationEventHandler += ValidationCallBack;

            XmlReader reader = XmlReader.Create(xml, xmlsettings);
            XmlSerializer serializer = new XmlSerializer(typeof(IdentityParameters));
            // Malformed XML or a root element that doesn't match still throws from here. Only
            // schema violations are routed to the callback.
            IdentityParameters ip = (IdentityParameters)serializer.Deserialize(reader);

            //Assign the values of the xml to variables.
            if (ip.AboutBox != null)
            {
                // Any element missing from the file leaves its field null, so every property may
                // be null after construction.
                AboutBox about = ip.AboutBox;
                if (about.Icon != null)
                    _iconLoc = about.Icon.location;
                if (about.BrandLabelLogo != null)
                    _brandLogoLoc = about.BrandLabelLogo.location;

                if (about.Caption != null)
                    _caption = about.Caption.value;

                if (about.UrlLink != null)
                    _urlLink = about.UrlLink.value;

                if (about.EULAs != null)
                {
                    // This is keyed by cultureName, and the value keeps the language as the term
                    // name. A duplicate cultureName makes Add throw and ends construction.
                    _eulas = new Dictionary<String, TermFileInfo>();
                    foreach (EULA eula in about.EULAs)
                    {
                        TermFileInfo fileInfo = new TermFileInfo();
                        fileInfo._termName = eula.language;
                        fileInfo._location = eula.location;
                        _eulas.Add(eula.cultureName, fileInfo);
                    }
                }

                if (about.CountrySpecificClauses != null)
                {
                    // This is keyed by cultureName, with the country stored as the term name. A
                    // duplicate cultureName throws, just as it does for EULAs.
                    _countrySpecificClauses = new Dictionary<String, TermFileInfo>();
                    foreach (CountrySpecificClause clause in about.CountrySpecificClauses)
                    {
                        TermFileInfo fileInfo = new TermFileInfo();
                        fileInfo._termName = clause.country;
                        fileInfo._location = clause.location;
                        _countrySpecificClauses.Add(clause.cultureName, fileInfo);
                    }
                }

                if (about.InstalledOptions != null)
                {
                    _installedOptions = new ArrayList();
                    foreach (InstalledOption option in about.InstalledOptions)
                    {
                        // An option counts as installed only when its key exists under
                        // HKEY_LOCAL_MACHINE. No value inside the key is read. When the element is
                        // present but nothing matches, the list is empty rather than null.
                        RegistryKey hidKey = Registry.LocalMachine.OpenSubKey
                         (option.registry);
                        if (hidKey != null)
                            _installedOptions.Add(option.name);
                    }
                }
            }
        }
        /// <summary>
        /// To validate the xml.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">XmlValidation</param>
        private void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            // The severity is not checked, so warnings clear the flag just as errors do.
            _validFlag = false;
        }
    }
}
