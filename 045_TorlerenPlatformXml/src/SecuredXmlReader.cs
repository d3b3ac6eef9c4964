using System.Xml;

namespace Torleren.Platform.Xml
{
    public class SecuredXmlReader
    {
        /// <summary>
        ///     Creates a secured instance of XmlReader used for reading the xml file securely.
        ///     It is a wrapper class around <c>XmlReader.Create()</c>.
        /// </summary>
        /// <param name="filePath">The file path where the xml file is located.</param>
        /// <param name="settings">The <c>XmlReaderSettings</c> that can be used to configure the new instance.</param>        
        /// <returns>A wrapper instance of XmlReader that is secured.</returns>
        public static XmlReader Create(string filePath, XmlReaderSettings settings)
        {
            // fall back to default settings when none are given
            if (settings == null)
            {
                settings = new XmlReaderSettings();
            }
            // The caller's settings object is changed in place, so its resolver stays null after
            // this call and no external resource is fetched.
            settings.XmlResolver = null;
            // Ignore skips the DOCTYPE instead of throwing, so documents that declare one still
            // load without expanding its entities.
            settings.DtdProcessing = DtdProcessing.Ignore;            
            return XmlReader.Create(filePath, settings);
        }
    }
}
