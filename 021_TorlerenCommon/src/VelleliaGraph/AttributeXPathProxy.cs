using System;
using System.Xml.XPath;

namespace Torleren.Common.VelleliaGraph
{
    /// <summary>
    /// An attribute of an element in the VelleliaGraph, such as the name of a field or the index of
    /// a queue entry.
    /// </summary>
    public class AttributeXPathProxy : XPathProxy
    {
        private readonly bool isId;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeXPathProxy"/> class.
        /// </summary>
        /// <param name="name">The attribute name.</param>
        /// <param name="isId">Whether the attribute identifies its element.</param>
        /// <param name="parent">The element that carries the attribute.</param>
        /// <param name="type">The type of the value.</param>
        /// <param name="value">The attribute value.</param>
        public AttributeXPathProxy(string name, bool isId, XPathProxy parent, Type type, object value)
            : base(name, parent, type, value)
        {
            this.isId = isId;
        }

        /// <summary>
        /// Gets a value indicating whether the attribute identifies its element.
        /// </summary>
        public bool IsId
        {
            get { return isId; }
        }

        /// <summary>
        /// Gets the node type: always an attribute.
        /// </summary>
        public override XPathNodeType NodeType
        {
            get { return XPathNodeType.Attribute; }
        }
    }
}
