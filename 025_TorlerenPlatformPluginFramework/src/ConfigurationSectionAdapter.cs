using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using Torleren.Platform.Xml;


namespace Torleren.Platform.PluginFramework
{
  /// <summary>
  /// This class can be used by custom dynamic configuration classes to read xml configuration
  /// elements into an xml document for analysis.
  /// </summary>
  public class ConfigurationSectionAdapter
  {
    private const string addElement = "add";
    private const string nameAttribute = "name";
    private const string serviceProviderDescriptorProprtyName = "serviceProviderDescriptor";
    private const string rootName = "root";

    /// <summary>
    /// Indexed on the serviceProviderDescriptor element by its name attribute.
    /// </summary>
    private IndexedXmlDocument _configurationXmlDoc = new IndexedXmlDocument(serviceProviderDescriptorProprtyName, nameAttribute);

    /// <summary>
    /// Creates a new ConfigurationSectionAdapter instance.
    /// </summary> 
    public ConfigurationSectionAdapter()
    {
    }

    /// <summary>
    /// Adds the XML element from a reader to the adapted configuration when the element is named "add".
    /// </summary>
    /// <param name="elementName">
    /// An elements name.
    /// </param>
    /// <param name="reader">
    /// The reader positioned on the element.
    /// </param>
    public void AdaptXmlSection(string elementName, System.Xml.XmlReader reader)
    {
      // We are only interested in the descriptors.
      if (addElement.Equals(elementName) == true)
      {
        RetrieveConfigurationElement(reader);
      }
      // The configuration system reads on from where this leaves the reader, so the element is
      // consumed here; left on it, the same element would be handed in again.
      reader.Skip();
    }

    /// <summary>
    /// Gets the result of any form of adaption that has occured on the configuration section.
    /// </summary>
    /// <returns>
    /// An IndexedXmlDocument object cotaining the supplied XmlReader data.
    /// </returns>
    public IndexedXmlDocument GetAdaptedXmlConfiguration()
    {
      return _configurationXmlDoc;
    }

    /// <summary>
    /// Creates an XML document from the supplied XmlReader.
    /// </summary>
    /// <param name="reader">
    /// An XmlReader object containing the configuration section.
    /// </param>
    private void RetrieveConfigurationElement(System.Xml.XmlReader reader)
    {
      StringBuilder sb = new StringBuilder();
      using (StringWriter stringWriter = new StringWriter(sb))
      {
        using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
        {
          xmlTextWriter.Formatting = Formatting.Indented;
          xmlTextWriter.IndentChar = '\t';

          xmlTextWriter.WriteStartElement(serviceProviderDescriptorProprtyName);
          // The name attribute stays an attribute; every other attribute becomes a child element
          // of the same name, so an add with name, assemblyName and altAssemblyLocation yields one
          // attribute and two child elements.
          if (reader.AttributeCount > 0)
          {
            for (bool hasMoreAttributes = reader.MoveToFirstAttribute();
                 hasMoreAttributes;
                 hasMoreAttributes = reader.MoveToNextAttribute())
            {
              if (nameAttribute.Equals(reader.Name,StringComparison.InvariantCultureIgnoreCase))
              {
                xmlTextWriter.WriteStartAttribute(reader.Name);
                xmlTextWriter.WriteValue(reader.Value);
                xmlTextWriter.WriteEndAttribute();
              }
            }
            for (bool hasMoreAttributes = reader.MoveToFirstAttribute();
                 hasMoreAttributes;
                 hasMoreAttributes = reader.MoveToNextAttribute())
            {
              if (!nameAttribute.Equals(reader.Name,StringComparison.InvariantCultureIgnoreCase))
              {
                xmlTextWriter.WriteStartElement(reader.Name);
                xmlTextWriter.WriteValue(reader.Value);
                xmlTextWriter.WriteEndElement();
              }
            }
            // Returns the reader to the element so the configuration system can continue reading
            // from the expected position.
            reader.MoveToElement();
          }
          xmlTextWriter.WriteEndElement();
        }
      }

      // Each time the add element is come across it will be added to this document.
      if (_configurationXmlDoc.DocumentElement != null)
      {
        XmlDocumentFragment newConfigXmlDoc = _configurationXmlDoc.CreateDocumentFragment();
        newConfigXmlDoc.InnerXml = sb.ToString();
        XmlNode dne = _configurationXmlDoc.DocumentElement;
        // Each later descriptor goes right after the first child, so after the first entry the
        // rest appear in reverse order of reading.
        dne.InsertAfter(newConfigXmlDoc, dne.FirstChild);
      }
      else
      { // First time inserted.
        // The first element creates the root, so the document has a single root that later
        // fragments are inserted into.
        string addElementTemplate = string.Format("<{0}>\r\n{1}\r\n</{2}>", rootName, sb.ToString(), rootName);
        _configurationXmlDoc.LoadXml(addElementTemplate);
      }
    }
  }
}
