/*
 * Two static helpers over login XML in the vellelia namespace, both loading the text without an
 * XML resolver. One returns the inner markup of the first session element below the root. The
 * other returns a copy of an authentication document with its IsInvariantCultureModeEnabled
 * element set to True.
 */
namespace Torleren.Vellelia.Controls.DataHelper
{
    using System;
    using System.Xml;
    using System.Text;
    using System.IO;

    /// <summary>
    /// Helper class for processing login XML.
    /// </summary>
    public sealed class LoginHelper
    {
        private const string prefixName = "prefix";
        private const string velleliaNamespaceName = "http://vellelia.torleren.com";
        private const string sessionXPath = "descendant::prefix:session";

        public static string ExtractLoginGuidFromXML(string loginXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(loginXml);

            // The namespace manager uses its own name table, separate from the document's.
            XmlNameTable nt = new NameTable();
            XmlNamespaceManager xnm = new XmlNamespaceManager(nt);
            xnm.AddNamespace(prefixName, velleliaNamespaceName);

            // descendant:: searches every depth below the root element, and SelectSingleNode keeps
            // only the first match.
            XmlNode sessionNode = doc.DocumentElement.SelectSingleNode(sessionXPath, xnm);

            // InnerXml returns the element's content as markup, so any child elements come back
            // with their tags.
            return sessionNode.InnerXml;
        }

        public static string CreateInvariantLoginSession(string loginXml)
        {
            if (loginXml == null || loginXml.Length == 0)
            {
                throw new ArgumentNullException("loginXml", "Value must not be null or contain an empty string");
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(loginXml);

            XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
            xnm.AddNamespace("vellelia", velleliaNamespaceName);

            XmlNode authenticationNode = doc.SelectSingleNode("vellelia:authentication", xnm);
            if (authenticationNode == null)
            {
                throw new XmlException("Not a valid authentication document");
            }

            // Looked up by unprefixed element name among the authentication element's direct
            // children.
            XmlNode invariantNode = authenticationNode["IsInvariantCultureModeEnabled"];
            if (invariantNode == null)
            {
                throw new XmlException("Not a valid authentication document");
            }
            // An element with no text is rejected rather than filled in; any existing text, True
            // or False, is overwritten.
            if (invariantNode.InnerText == string.Empty)
            {
                throw new System.Exception("Document does not contain a culture mode");
            }
            invariantNode.InnerText = "True";

            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            // Serializes the whole edited document, including the changed element, back into the
            // StringBuilder.
            doc.Save(sw);

            return sb.ToString();
        }
    }
}
