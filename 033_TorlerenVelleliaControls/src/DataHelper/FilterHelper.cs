using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace Torleren.Vellelia.Controls.DataHelper
{
	/// <summary>
    /// Summary description for FilterHelper.
	/// </summary>
	public class FilterHelper
	{
        /// <summary>
        /// Converts a hashtable of values to XML
        /// </summary>
        /// <param name="filterValueByName">A hashtable of values</param>
        /// <returns>An XML representation of hashtable values</returns>
		public static string ToFilterXml(Hashtable filterValueByName)
        {
            // Keys must be strings, or the cast below throws; a null value throws on ToString.
            if (filterValueByName == null) throw new System.ArgumentNullException("filterValueByName", "Must contain a valid HashTable");
            
            
            StringWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);

            writer.WriteStartDocument();
            writer.WriteStartElement("filter");
            // Written as the default namespace, which is the same URI as
            // AppsEnvironment.NamespaceURI.
            writer.WriteAttributeString("xmlns", "http://vellelia.torleren.com");

            foreach (DictionaryEntry entry in filterValueByName)
            {
                string name = (string) entry.Key;
                object value = entry.Value;
                // EncodeName turns key characters that are not allowed in XML names into escape
                // sequences, so any key gives a valid element name.
                writer.WriteElementString(XmlConvert.EncodeName(name), value.ToString());
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
            return sw.ToString();   
        }
	}
}
