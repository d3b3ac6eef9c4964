using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection;
using System.Resources;
using Torleren.PelnoVik.ZalvoToXML;

namespace Torleren.PelnoVik.ZalvoTo
{
    /// <summary>
    /// This class reads and validates the Splash screen parameters.
    /// </summary>
    class SplashScreen
    {
        /// <summary>
        /// Static, so all instances share one file path and each construction replaces it.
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
        private String _backgroundColor;
        private String _textColor;
        private String _iconLoc;
        private String _slogan;
        private String _brandLogoLoc;
        /// <summary>
        /// Static and shared with every instance. It is reset to true on each construction and
        /// cleared by any schema or validation event, so it describes only the latest file read.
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
        /// The set-get method that retieves BackGround color from the 
        /// variable _backgroundColor
        /// </summary>
        public String BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                _backgroundColor = value;
            }
        }

        /// <summary>
        /// The set-get method that retieves the text color from the 
        /// variable _textColor
        /// </summary>
        public String TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
            }
        }
        /// <summary>
        /// The set-get method that retieves path of the Icon from the 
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

        /// <summary>
        /// The set-get method that retieves the slogan from the 
        /// variable _slogan
        /// </summary>
        public String Slogan
        {
            get
            {
                return _slogan;
            }
            set
            {
                _slogan = value;
            }
        }
        /// <summary>
        /// The set-get method that retieves the path of the Brand Logo from the 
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
        public SplashScreen(String xml, String schema)
        {
            _xml = xml;
            _schema = schema;

            // This must be set before reading, because the callback only ever sets it to false.
            _validFlag = true;

            XmlSchemaSet schemaSet = new XmlSchemaSet();
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The schema comes from an embedded resource of this name, and the lookup returns null
            // if no resource has that exact name.
            Stream stream = assembly.GetManifestResourceStream(schema);

            //load schema from our resource and validate xml against it 
            XmlSchema xmlSchema = XmlSchema.Read(stream, ValidationCallBack);
            schemaSet.Add(xmlSchema);
            schemaSet.ValidationEventHandler += ValidationCallBack;
            schemaSet.Compile();

            XmlReaderSettings xmlsettings = new XmlReaderSettings();
            xmlsettings.ValidationType = ValidationType.Schema;
            xmlsettings.Schemas = schemaSet;
            // Because a handler is attached, validation problems don't throw. The document is
            // still deserialized, and only the valid flag records the failure.
            xmlsettings.ValidationEventHandler += ValidationCallBack;

            XmlReader reader = XmlReader.Create(xml, xmlsettings);
            XmlSerializer serializer = new XmlSerializer(typeof(IdentityParameters));
            IdentityParameters ip = (IdentityParameters)serializer.Deserialize(reader);

            //Assign the values of the xml to variables.
            if (ip.SplashScreen != null)
            {
                // Qualified because this class is also named SplashScreen.
                ZalvoToXML.SplashScreen ss = ip.SplashScreen;
                // The colours are copied as raw attribute strings without parsing, and they stay
                // null when the attribute is absent.
                _backgroundColor = ss.backgroundColor;
                _textColor = ss.textColor;

                // Absent child elements leave the matching fields null.
                if (ss.Icon != null)
                    _iconLoc = ss.Icon.location;

                if (ss.Slogan != null)
                    _slogan = ss.Slogan.value;

                if (ss.BrandLabelLogo != null)
                    _brandLogoLoc = ss.BrandLabelLogo.location;
            }
        }
        /// <summary>
        /// To validate the xml.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">XmlValidation</param>
        private void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            _validFlag = false;
        }
    }
}
