using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace Torleren.Vellelia.Controls.DataHelper
{
	/// <summary>
	/// Reads the KPI component names from a components XML document.
	/// </summary>
	internal sealed class GetKPIComponentsHelper
	{
    /// <summary>
    /// Returns the inner text of each child of the root vellelia:components element, or null if it has
    /// none. Throws XmlException when that root element is absent.
    /// </summary>
    public static string[] GetKPIComponents(string componentsXml)
    {
      XmlDocument componentsDocument = new System.Xml.XmlDocument();
      // No resolver, so external entities and DTDs in the input are not fetched.
      componentsDocument.XmlResolver = null;
      componentsDocument.LoadXml(componentsXml);
      XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(componentsDocument.NameTable);
      xmlnsManager.AddNamespace("vellelia", "http://vellelia.torleren.com");
      XmlNode componentsNode = componentsDocument.SelectSingleNode("vellelia:components", xmlnsManager);
      if (componentsNode == null)
        throw new XmlException("Not a valid components document");
      
      if (componentsNode.ChildNodes.Count > 0)
      {
        ArrayList components = new ArrayList(componentsNode.ChildNodes.Count);

        foreach (XmlNode componentNode in componentsNode.ChildNodes)
        {
          // All child node kinds are taken, including text and comment nodes, not only elements.
          components.Add(componentNode.InnerText);
        }

        return (string[])components.ToArray(typeof(string));
      }

      return null;
    }
  }
}
