/*
 * Wraps an XmlDocument and keeps a dictionary from an id attribute's value to the element carrying
 * it. The dictionary is filled by a NodeInserted handler, which is attached only when the element
 * and attribute names are given to the constructor. Loading or clearing empties the dictionary
 * first, so lookups reflect only the current content.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Torleren.Platform.Xml
{
    public class IndexedXmlDocument
    {
        private XmlDocument underlyingDoc;
        private Dictionary<string, XmlNode> hashTable;
        private string idAttributeName;
        private string elementName;

        public IndexedXmlDocument()
        {
            underlyingDoc = new XmlDocument();
            hashTable = new Dictionary<string, XmlNode>();
        }

        public IndexedXmlDocument(string elementName, string idAttributeName)
            : this()
        {
            this.elementName = elementName;
            this.idAttributeName = idAttributeName;
            // Attached before the three-argument constructor calls LoadXml, so insert events
            // raised by that load reach the index.
            underlyingDoc.NodeInserted += new XmlNodeChangedEventHandler(IndexedXmlDocumentNodeInserted);
        }

        public IndexedXmlDocument(string xml, string elementName, string idAttributeName)
            : this(elementName, idAttributeName)
        {
            underlyingDoc.LoadXml(xml);
        }

        void IndexedXmlDocumentNodeInserted(object sender, XmlNodeChangedEventArgs e)
        {
            if (e.Node.NodeType == XmlNodeType.Attribute)
            {
                if (e.NewParent.Name == elementName && e.Node.Name == idAttributeName)
                {
                    string name = e.Node.Value;
                    // Dictionary.Add throws ArgumentException if two matching elements share an id
                    // value.
                    hashTable.Add(name, e.NewParent);
                }
            }
        }

        public XmlNode GetElementByIdAttribute(string id)
        {
            // Throws KeyNotFoundException for an id that was never indexed.
            return hashTable[id];
        }

        public void Clear()
        {
            if (DocumentElement != null)
            {
                DocumentElement.InnerXml = String.Empty;
            }
            // Removed nodes are not tracked, so the whole index is dropped here.
            hashTable.Clear();
        }

        public void LoadXml(string xml)
        {
            hashTable.Clear();
            underlyingDoc.LoadXml(xml);
        }

        public XmlDocumentFragment CreateDocumentFragment()
        {
            return underlyingDoc.CreateDocumentFragment();
        }

        public XmlElement DocumentElement
        {
            get { return underlyingDoc.DocumentElement; }
        }
    }
}
