using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Torleren.Common.VelleliaGraph
{
    /// <summary>
    /// This class provides the actual implementation of XPathNavigator.
    /// </summary>
    public class VelleliaXPathNavigator : XPathNavigator
    {
        /// <summary>
        /// The root proxy is fixed for the navigator's lifetime; xPathProxy is the current position
        /// and moves away from it as the navigator is moved.
        /// </summary>
        private RootXPathProxy rootProxy;
        private XPathProxy xPathProxy;


        /// <summary>
        /// Initializes a new instance of the <see cref="VelleliaXPathNavigator"/> class.
        /// </summary>
        public VelleliaXPathNavigator()
        {
            rootProxy = new RootXPathProxy();
            // A new navigator starts positioned on the root.
            xPathProxy = rootProxy;
        }


        /// <summary>
        /// Gets the current xpath.
        /// </summary>
        /// <value>The current xpath.</value>
        public string CurrentXPath
        {
            get
            {
                // Every member that reads xPathProxy checks it for null first and falls back to a
                // neutral value, because nothing in the shown code makes a null position
                // impossible.
                return xPathProxy != null ? xPathProxy.CurrentXPath : null;
            }
        }

        
        /// <summary>
        /// Returns true if the element has child nodes.
        /// </summary>
        public override bool HasChildren
        {
            get 
            {
                trace("HasChildren");
                // A node that has only text still counts as having children, so it is never
                // reported as an empty element. With no position it answers true.
                return xPathProxy != null ? (xPathProxy.HasChildren || xPathProxy.HasText) : true;
            }
        }


        /// <summary>
        /// Gets the name table used.
        /// </summary>
        /// <value>The name table.</value>
        public override XmlNameTable NameTable
        {
            get 
            {
                trace("NameTable");
                return xPathProxy != null ? xPathProxy.NameTable : null;
            }
        }


        /// <summary>
        /// Gets the type of the node.
        /// </summary>
        /// <value>The type of the node.</value>
        public override XPathNodeType NodeType
        {
            get
            {
                // With no position the node type is 0, which is XPathNodeType.Root.
                XPathNodeType type = xPathProxy != null ? xPathProxy.NodeType : XPathNodeType.Root;
                trace("NodeType:" + type);
                return type;
            }
        }


        /// <summary>
        /// Gets the name of the local.
        /// </summary>
        /// <value>The name of the local.</value>
        public override string LocalName
        {
            get 
            {
                trace("LocalName");
                return xPathProxy != null ? xPathProxy.LocalName : string.Empty;
            }
        }


        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get 
            {
                trace("Name");
                return xPathProxy != null ? xPathProxy.Name : string.Empty;
            }
        }


        /// <summary>
        /// Gets the namespace URI.
        /// </summary>
        /// <value>The namespace URI.</value>
        public override string NamespaceURI
        {
            get 
            {
                trace("NamespaceURI");
                // Namespaces are not modelled; every node reports an empty namespace URI and
                // prefix, so name tests with a namespace never match.
                return string.Empty;
            }
        }


        /// <summary>
        /// Gets the prefix.
        /// </summary>
        /// <value>The prefix.</value>
        public override string Prefix
        {
            get
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Gets the base URI.
        /// </summary>
        /// <value>The base URI.</value>
        public override string BaseURI
        {
            get
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is empty element.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty element; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEmptyElement
        {
            get 
            {
                trace("IsEmptyElement");
                // IsEmptyElement is simply the negation of HasChildren, so a node with text is not
                // empty.
                return !HasChildren;
            }
        }


        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public override string Value
        {
            get 
            {
                trace("Value");
                return xPathProxy != null ? xPathProxy.Value : string.Empty;
            }
        }


        /// <summary>
        /// Gets the underlying object.
        /// </summary>
        /// <value>The underlying object.</value>
        public override object UnderlyingObject
        {
            get
            {
                return xPathProxy != null ? xPathProxy.UnderlyingObject : (object) null;
            }
        }


        /// <summary>
        /// Gets the type of the underlying object.
        /// </summary>
        /// <value>The type of the underlying object.</value>
        public Type UnderlyingObjectType
        {
            get
            {
                return xPathProxy != null ? xPathProxy.UnderlyingObjectType : null;
            }
        }


        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public object Id
        {
            get
            {
                // With no position the id is an empty string rather than null.
                return xPathProxy != null ? xPathProxy.Id : (object) string.Empty;
            }
        }


        /// <summary>
        /// Creates a new <see cref="XPathNavigator"/> that is a copy of the current node.
        /// </summary>
        /// <returns>A new <see cref="XPathNavigator"/> that contains a copy of this <see cref="VelleliaXPathNavigator"/>.</returns>
        public override XPathNavigator Clone()
        {
            trace("Clone()");
            VelleliaXPathNavigator ampaXPathNavigator = new VelleliaXPathNavigator();
            // The clone shares the same proxy objects instead of copying them. Proxy state that
            // changes, such as the state reset in MoveToParent, is therefore seen by both
            // navigators.
            ampaXPathNavigator.rootProxy = this.rootProxy;
            ampaXPathNavigator.xPathProxy = this.xPathProxy;
            return ampaXPathNavigator;
        }


        /// <summary>
        /// Determines whether this <see cref="VelleliaXPathNavigator"/> instance is in same postion of the navigator given.
        /// </summary>
        /// <param name="other">The other navigator to query.</param>
        /// <returns>
        /// 	<c>true</c> if the two navigators are in the same position otherwise, <c>false</c>.
        /// </returns>
        public override bool IsSamePosition(XPathNavigator other)
        {
            trace("IsSamePosition()");
            VelleliaXPathNavigator otherNavigator = other as VelleliaXPathNavigator;
            // Only the attribute and element positions are compared, not which object graph they
            // belong to, so navigators over different graphs can compare as equal. A null proxy on
            // either side throws NullReferenceException.
            return otherNavigator != null && (otherNavigator.xPathProxy.AttributePosition == this.xPathProxy.AttributePosition && otherNavigator.xPathProxy.ElementPosition == this.xPathProxy.ElementPosition);
        }


        /// <summary>
        /// Moves to XPath navigator.
        /// </summary>
        /// <param name="other">The other XPath navigator to move to.</param>
        /// <returns>true, if the move was a success; false, otherwise</returns>
        public override bool MoveTo(XPathNavigator other)
        {
            trace("MoveTo()");
            VelleliaXPathNavigator ampaXPathNavigator = other as VelleliaXPathNavigator;
            if (ampaXPathNavigator != null)
            {
                // The position is taken from the other navigator.
                xPathProxy = ampaXPathNavigator.xPathProxy;
                return true;
            }
            // Any navigator that is not an VelleliaXPathNavigator leaves the position unchanged.
            return false;
        }


        /// <summary>
        /// Moves the cursor to the first attribute of the current node.
        /// </summary>
        /// <returns>true, if the move was a success; false, otherwise</returns>
        public override bool MoveToFirstAttribute()
        {
            trace("MoveToFirstAttribute()");
            // Each Move method keeps the current position when the proxy returns null, as
            // XPathNavigator callers expect after a failed move.
            XPathProxy firstAttribute = xPathProxy != null ? xPathProxy.MoveToFirstAttribute() : null;
            if (firstAttribute != null)
            {
                xPathProxy = firstAttribute;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Moves to first child.
        /// </summary>
        /// <returns>true, if the move was a success; false, otherwise</returns>
        public override bool MoveToFirstChild()
        {
            trace("MoveToFirstChild()");
            XPathProxy firstChild = xPathProxy != null ? xPathProxy.MoveToFirstChild() : null;
            if (firstChild != null)
            {
                xPathProxy = firstChild;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Moves the cursor to the first namespace node of the current element in the specified scope.
        /// </summary>
        /// <param name="namespaceScope">An XPathNamespaceScope value describing the namespace scope.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moved to the first namespace node; false if there are no namespace nodes or if the <see cref="VelleliaXPathNavigator"/> is not positioned on an element node.</returns>
        public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
        {
            // Without namespace nodes, namespace axes in XPath queries always return nothing.
            trace("MoveToFirstNamespace()");
            // not supported.
            return false;
        }


        /// <summary>
        /// Moves to the node that has an attribute of type ID whose value matches the specified string.
        /// </summary>
        /// <param name="id">A string representing the ID value of the node to which you want to move. This argument does not need to be atomized.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moved to the identified node; otherwise, false and the position of the <see cref="VelleliaXPathNavigator"/> is unchanged.</returns>
        public override bool MoveToId(string id)
        {
            trace("MoveToId()");
            // ID lookup always fails, so the XPath id() function returns no nodes.
            return false;
        }


        /// <summary>
        /// Moves to the next.
        /// </summary>
        /// <returns>true, if the move was a success; false, otherwise</returns>
        public override bool MoveToNext()
        {
            trace("MoveToNext() - XPathProxy is null:" + (xPathProxy == null));
            XPathProxy next = xPathProxy != null ? xPathProxy.MoveToNext() : null;
            if (next != null)
            {
                xPathProxy = next;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Moves to the next attribute.
        /// </summary>
        /// <returns>true, if the move was a success; false, otherwise</returns>
        public override bool MoveToNextAttribute()
        {
            trace("MoveToNextAttribute()");
            XPathProxy nextAttribute = xPathProxy != null ? xPathProxy.MoveToNextAttribute() : null;
            if (nextAttribute != null)
            {
                xPathProxy = nextAttribute;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Moves the cursor to the next namespace node within the specified scope.
        /// </summary>
        /// <param name="namespaceScope">An <see cref="XPathNamespaceScope"/> value specifying the namespace scope.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moved to the next namespace node; false if the <see cref="VelleliaXPathNavigator"/> is not positioned on an element node, or if there are no more namespace nodes in the defined scope. If **false**, the <see cref="VelleliaXPathNavigator"/> remains positioned on the current namespace node.</returns>
        public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
        {
            trace("MoveToNextNamespace()");
            // not supported.
            return false;
        }


        /// <summary>
        /// Moves to parent.
        /// </summary>
        /// <returns>true, if the move was a success; false, otherwise</returns>
        public override bool MoveToParent()
        {
            trace("MoveToParent()");
            if (xPathProxy != null && xPathProxy.Parent != null)
            {
                xPathProxy = xPathProxy.Parent;
                // The parent's state is reset when moving up. Because clones share proxies, this
                // also changes what other navigators on the same parent see.
                xPathProxy.Reset();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Moves to previous.
        /// </summary>
        /// <returns>true, if the move was a success; false, otherwise</returns>
        public override bool MoveToPrevious()
        {
            trace("MoveToPrevious()");
            XPathProxy previous = xPathProxy != null ? xPathProxy.MoveToPrevious() : null;
            if (previous != null)
            {
                xPathProxy = previous;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Moves to the root node to which the current node belongs.
        /// </summary>
        public override void MoveToRoot()
        {
            trace("MoveToRoot()");
            // MoveToRoot always succeeds, even when no moves have been made.
            xPathProxy = rootProxy;
        }


        /// <summary>
        /// Gets the value of the attribute with the specified local name and namespace URI.
        /// </summary>
        /// <param name="localName">The local name of an attribute.</param>
        /// <param name="namespaceURI">The namespace URI of an attribute.</param>
        /// <returns>The value of the specified attribute. This method returns an empty string ("") if a matching attribute is not found.</returns>
        public override string GetAttribute(string localName, string namespaceURI)
        {
            trace("GetAttribute(" + localName + ",)");
            // This override and the ones after it only call trace before handing off to the base
            // XPathNavigator. The base class builds its results from the core Move methods above,
            // so they follow the same rules: no namespaces and failed moves keep the position.
            return base.GetAttribute(localName, namespaceURI);
        }


        /// <summary>
        /// Moves the cursor to the attribute with the specified local name and namespace URI.
        /// </summary>
        /// <param name="localName">The local name of an attribute.</param>
        /// <param name="namespaceURI">The namespace URI of the attribute.</param>
        /// <returns>true if the attribute is found; otherwise false. If false, the position of the <see cref="VelleliaXPathNavigator"/> is unchanged.</returns>
        public override bool MoveToAttribute(string localName, string namespaceURI)
        {
            trace("MoveToAttribute(" + localName + ",)");
            return base.MoveToAttribute(localName, namespaceURI);
        }


        /// <summary>
        /// Gets the value of the local name of a namespace node that matches a specified prefix.
        /// </summary>
        /// <param name="name">The prefix whose local name you want to find.</param>
        /// <returns>If the current node is an element, the value of the local name (<see langword="LocalName"/>) of the namespace node, whose name (<see langword="Name"/>) matches the specified prefix is returned; otherwise String.Empty is returned. If name is String.Empty, and there is a default namespace, the value of the namespace URI for the default namespace is returned.</returns>
        public override string GetNamespace(string name)
        {
            trace("GetNamespace(" + name + ")");
            return base.GetNamespace(name);
        }


        /// <summary>
        /// Moves the cursor to a namespace node with the specified local name.
        /// </summary>
        /// <param name="name">A <see cref="string"/> that specifies the local name of the namespace node to move to.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moved to the matching namespace node; otherwise, false. If false, the <see cref="VelleliaXPathNavigator"/> remains at the original position.</returns>
        public override bool MoveToNamespace(string name)
        {
            trace("MoveToNamespace(" + name + ")");
            return base.MoveToNamespace(name);
        }


        /// <summary>
        /// Moves the <see cref="VelleliaXPathNavigator"/> to the first sibling node of the current node.
        /// </summary>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moved to the first sibling; otherwise, false. If false, the position of the <see cref="VelleliaXPathNavigator"/> is unchanged.</returns>
        public override bool MoveToFirst()
        {
            trace("MoveToFirst()");
            return base.MoveToFirst();
        }


        /// <summary>
        /// Moves the <see cref="VelleliaXPathNavigator"/> to the child node of the current node that has the specified local name and namespace URI.
        /// </summary>
        /// <param name="localName">The local name of the child node to move to.</param>
        /// <param name="namespaceURI">The namespace URI of the child node to move to.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moves to the first child node of the current node that has the specified <paramref name="localName"/> and <paramref name="namespaceURI"/>; otherwise, false, and the <see cref="VelleliaXPathNavigator"/> remains at the original position.</returns>
        public override bool MoveToChild(string localName, string namespaceURI)
        {
            // The trace text says MoveToFirst even though this is MoveToChild.
            trace("MoveToFirst()");
            return base.MoveToChild(localName, namespaceURI);
        }


        /// <summary>
        /// Moves the <see cref="VelleliaXPathNavigator"/> to the child of the current node that has the specified node type.
        /// </summary>
        /// <param name="type">The node type to match.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moves to the first child node of the current node that has the specified node type; otherwise, false, and the position of the <see cref="VelleliaXPathNavigator"/> is unchanged.</returns>
        public override bool MoveToChild(XPathNodeType type)
        {
            trace("MoveToChild(" + type + ")");
            return base.MoveToChild(type);
        }


        /// <summary>
        /// Moves the cursor to the following node in document order of the current element that has the specified name and namespace URI.
        /// </summary>
        /// <param name="localName">The local name of the node to find.</param>
        /// <param name="namespaceURI">The namespace URI of the node to find.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moved to the next element that has the specified name and namespace URI; otherwise, false. If false, the <see cref="VelleliaXPathNavigator"/> remains at the original position.</returns>
        public override bool MoveToFollowing(string localName, string namespaceURI)
        {
            trace("MoveToFollowing(" + localName + ",)");
            return base.MoveToFollowing(localName, namespaceURI);
        }


        /// <summary>
        /// Moves the <see cref="VelleliaXPathNavigator"/> to the following node of the current element at the same level as the current element that has the given name and namespace URI.
        /// </summary>
        /// <param name="localName">A <see cref="string"/> that specifies the local name of the element to find.</param>
        /// <param name="namespaceURI">A <see cref="string"/> that specifies the namespace URI of the element to find.</param>
        /// <param name="end">A <see cref="VelleliaXPathNavigator"/> that specifies the ending position for the search.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moved to the next element that has the given name and namespace URI; otherwise, false and the <see cref="VelleliaXPathNavigator"/> remains at the original position</returns>
        /// <exception cref="ArgumentException">The nodes being compared belong to two different <see cref="VelleliaXPathNavigator"/> instances.</exception>
        public override bool MoveToFollowing(string localName, string namespaceURI, XPathNavigator end)
        {
            trace("MoveToFollowing(" + localName + ",,)");
            return base.MoveToFollowing(localName, namespaceURI, end);
        }


        /// <summary>
        /// Moves the cursor to the following node in document order of the current element.
        /// </summary>
        /// <param name="type">The type of node to move to. Available values are taken from the <see cref="XPathNodeType"/> enumeration. The currently accepted types are: **Element**, **Comment** and **ProcessingInstruction**.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> to moved successfully to that node; otherwise, false and the <see cref="VelleliaXPathNavigator"/> remains at the original position.</returns>
        public override bool MoveToFollowing(XPathNodeType type)
        {
            trace("MoveToFollowing(" + type + ")");
            return base.MoveToFollowing(type);
        }


        /// <summary>
        /// Moves the cursor to the following node in document order of the current node within the scope of the specified node.
        /// </summary>
        /// <param name="type">The type of node to move to. Available values are taken from the <see cref="XPathNodeType"/> enumeration. The currently accepted types are **Element**, **Comment** and **ProcessingInstruction**.</param>
        /// <param name="end">A <see cref="VelleliaXPathNavigator"/> that specifies the node that delimits the scope of the search.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> to moved successfully to that node; otherwise, false and the <see cref="VelleliaXPathNavigator"/> remains at the original position.</returns>
        /// <exception cref="ArgumentException">The nodes being compared belong to two different <see cref="VelleliaXPathNavigator"/> instances.</exception>
        public override bool MoveToFollowing(XPathNodeType type, XPathNavigator end)
        {
            trace("MoveToFollowing(" + type + ",)");
            return base.MoveToFollowing(type, end);
        }


        /// <summary>
        /// Moves the <see cref="VelleliaXPathNavigator"/> to the next sibling node of the current node that matches the specified <see cref="string"/> and URI.
        /// </summary>
        /// <param name="localName">A <see cref="string"/> specifying the local name of the node to match.</param>
        /// <param name="namespaceURI">A <see cref="string"/> specifying the namespace URI of the node to match.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> to moved to the next sibling matching the specified <see cref="string"/> and URI; otherwise, false, and the <see cref="VelleliaXPathNavigator"/> remains at the original position.</returns>
        public override bool MoveToNext(string localName, string namespaceURI)
        {
            trace("MoveToNext(" + localName + ",,)");
            return base.MoveToNext(localName, namespaceURI);
        }


        /// <summary>
        /// Moves the <see cref="VelleliaXPathNavigator"/> to the next sibling node of the same type as the current node.
        /// </summary>
        /// <param name="type">An <see cref="XPathNodeType"/> value specifying the type of node to match. Available values are taken from the <see cref="XPathNodeType"/> enumeration. The currently accepted types are **Element**, **Comment** and **ProcessingInstruction**.</param>
        /// <returns>true if the <see cref="VelleliaXPathNavigator"/> successfully moved to the next sibling of the specified type otherwise, false if there are no more siblings of the specified type. If false, the <see cref="VelleliaXPathNavigator"/> remains positioned on the current node.</returns>
        public override bool MoveToNext(XPathNodeType type)
        {
            trace("MoveToNext(" + type + ")");
            return base.MoveToNext(type);
        }


        /// <summary>
        /// Returns a value indicating whether the position of the current <see cref="VelleliaXPathNavigator"/> is on a node that is a descendant of the node containing the supplied <see cref="VelleliaXPathNavigator"/>.
        /// </summary>
        /// <param name="nav">The node to test.</param>
        /// <returns>true if the current node is a descendant of the node that contains the supplied <see cref="VelleliaXPathNavigator"/>; otherwise, false and the current node does not change.</returns>
        public override bool IsDescendant(XPathNavigator nav)
        {
            trace("IsDescendant(" + nav + ")");
            return base.IsDescendant(nav);
        }


        /// <summary>
        /// Compares the position of the <see cref="VelleliaXPathNavigator"/> with the position of the supplied navigator.
        /// </summary>
        /// <param name="nav">The navigator to compare against.</param>
        /// <returns>One of the <see cref="XmlNodeOrder"/> values.</returns>
        public override XmlNodeOrder ComparePosition(XPathNavigator nav)
        {
            trace("ComparePosition(" + nav + ")");
            return base.ComparePosition(nav);
        }


        /// <summary>
        /// Determines whether the current node matches the specified <see cref="XPathExpression"/>.
        /// </summary>
        /// <param name="expr">An <see cref="XPathExpression"/> object containing a valid XPath expression.</param>
        /// <returns>true if the current node matches the <paramref name="expr"/>; otherwise, false.</returns>
        /// <exception cref="XPathException">An invalid XPath expression was entered.</exception>
        public override bool Matches(XPathExpression expr)
        {
            trace("Matches(" + expr + ")");
            return base.Matches(expr);
        }


        /// <summary>
        /// Determines whether the current node matches the specified XPath expression.
        /// </summary>
        /// <param name="xpath">A <see cref="string"/> representing a valid XPath expression.</param>
        /// <returns>true if the current node matches the <paramref name="xpath"/>; otherwise, false.</returns>
        /// <exception cref="XPathException">An invalid XPath expression was entered.</exception>
        public override bool Matches(string xpath)
        {
            trace("Matches(" + xpath + ")");
            return base.Matches(xpath);
        }


        /// <summary>
        /// Selects a node set, using the specified XPath expression.
        /// </summary>
        /// <param name="xpath">A <see cref="string"/> representing a valid XPath expression.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> object that contains the selected node set.</returns>
        /// <exception cref="XPathException">An invalid XPath expression was entered.
        /// -or-
        /// **xpath** returns an XPath node-set expression.
        /// -or-
        /// Returns an XPath expression that evaluates to a number.
        /// -or-
        /// Returns an XPath expression that evaluates to a Boolean value.
        /// -or-
        /// Returns an XPath expression that evaluates to a String Value.
        /// </exception>
        public override XPathNodeIterator Select(string xpath)
        {
            trace("Select(" + xpath + ")");
            return base.Select(xpath);
        }


        /// <summary>
        /// Selects a <see cref="XPathNodeIterator"/> using the specified XPath expression. Any prefixes found in the XPath expression are resolved using the supplied <see cref="IXmlNamespaceResolver"/>.
        /// </summary>
        /// <param name="xpath">A <see cref="string"/> representing a valid XPath expression.</param>
        /// <param name="resolver">An <see cref="IXmlNamespaceResolver"/> object used to resolve namespaces for prefixes in the XPath expression.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> object. This object can be used to iterate over the selected node set.</returns>
        /// <exception cref="XPathException">The XPath expression is invalid.
        /// -or-
        /// **xpath** returns an XPath node-set expression.
        /// -or-
        /// Returns an XPath expression that evaluates to a number.
        /// -or-
        /// Returns an XPath expression that evaluates to a Boolean value.
        /// -or-
        /// Returns an XPath expression that evaluates to a String Value.</exception>
        public override XPathNodeIterator Select(string xpath, IXmlNamespaceResolver resolver)
        {
            trace("Select(" + xpath + ",)");
            return base.Select(xpath, resolver);
        }


        /// <summary>
        /// Selects a <see cref="XPathNodeIterator"/> using the XPath query supplied. The <see cref="XPathNodeIterator"/> can then be traversed using the <see cref="XPathNodeIterator.MoveNext"/> method.
        /// </summary>
        /// <param name="expr">A <see cref="XPathExpression"/> object containing a valid XPath expression.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> object. This object can be used to iterate over the selected node set.</returns>
        /// <exception cref="XPathException">An invalid XPath expression is supplied.</exception>
        public override XPathNodeIterator Select(XPathExpression expr)
        {
            trace("Select(" + expr + ")");
            return base.Select(expr);
        }


        /// <summary>
        /// Selects the ancestor nodes of the current node that match the specified type.
        /// </summary>
        /// <param name="type">An <see cref="XPathNodeType"/> value specifying the type of node to match. Available values are taken from the <see cref="XPathNodeType"/> enumeration. The acceptable node types are: **Element**, **ProcessingInstruction** and **Comment**.</param>
        /// <param name="matchSelf">true to include the context node in the selection if it matches master; otherwise, false.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> object used to iterate through the selected nodes.</returns>
        public override XPathNodeIterator SelectAncestors(XPathNodeType type, bool matchSelf)
        {
            trace("SelectAncestors(" + type + ",)");
            return base.SelectAncestors(type, matchSelf);
        }


        /// <summary>
        /// Selects the ancestor nodes of the current node that match the specified name and URI.
        /// </summary>
        /// <param name="name">A <see cref="string"/> specifying the local name of the node to match.</param>
        /// <param name="namespaceURI">A <see cref="string"/> specifying the namespace URI of the node to match.</param>
        /// <param name="matchSelf">true to include the context node in the selection if it matches master; otherwise, false.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> object used to iterate through the selected nodes.</returns>
        public override XPathNodeIterator SelectAncestors(string name, string namespaceURI, bool matchSelf)
        {
            trace("SelectAncestors(" + name + ",)");
            return base.SelectAncestors(name, namespaceURI, matchSelf);
        }


        /// <summary>
        /// Selects the child nodes of the current <see cref="VelleliaXPathNavigator"/> position that match the specified type.
        /// </summary>
        /// <param name="type">An <see cref="XPathNodeType"/> value specifying the type of node to match. Available values are taken from the <see cref="XPathNodeType"/> enumeration. The acceptible node types are: **Element**, **ProcessingInstruction** and **Comment**.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> containing the child nodes that match the specified type.</returns>
        public override XPathNodeIterator SelectChildren(XPathNodeType type)
        {
            trace("SelectChildren(" + type + ")");
            return base.SelectChildren(type);
        }


        /// <summary>
        /// Selects the child nodes of the current <see cref="VelleliaXPathNavigator"/> position that match the specified name and URI.
        /// </summary>
        /// <param name="name">A <see cref="string"/> specifying the local name of the node to match.</param>
        /// <param name="namespaceURI">A <see cref="string"/> specifying the namespace URI of the node to match.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> containing the child nodes that match the specified name and URI.</returns>
        public override XPathNodeIterator SelectChildren(string name, string namespaceURI)
        {
            trace("SelectChildren(" + name + ",)");
            return base.SelectChildren(name, namespaceURI);
        }


        /// <summary>
        /// Selects the descendant nodes of the current node that match the specified type.
        /// </summary>
        /// <param name="type">An <see cref="XPathNodeType"/> value specifying the type of node to match. Available values are taken from the <see cref="XPathNodeType"/> enumeration. The acceptible node types are: **Element**, **ProcessingInstruction** and **Comment**.</param>
        /// <param name="matchSelf">true to include the context node in the selection if it matches master; otherwise, false.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> containing the selected descendant nodes that match the specified type.</returns>
        public override XPathNodeIterator SelectDescendants(XPathNodeType type, bool matchSelf)
        {
            trace("SelectDescendants(" + type + ",)");
            return base.SelectDescendants(type, matchSelf);
        }


        /// <summary>
        /// Selects the descendant nodes of the current node that match the specified name and URI.
        /// </summary>
        /// <param name="name">A <see cref="string"/> specifying the local name of the node to match.</param>
        /// <param name="namespaceURI">A <see cref="string"/> specifying the namespace URI of the node to match.</param>
        /// <param name="matchSelf">true to include the context node in the selection if it matches master; otherwise, false.</param>
        /// <returns>An <see cref="XPathNodeIterator"/> containing the selected descendant nodes that match the specified name and URI.</returns>
        public override XPathNodeIterator SelectDescendants(string name, string namespaceURI, bool matchSelf)
        {
            trace("SelectDescendants(" + name + ",)");
            return base.SelectDescendants(name, namespaceURI, matchSelf);
        }


        /// <summary>
        /// Compiles the specified XPath expression.
        /// </summary>
        /// <param name="xpath">A <see cref="string"/> representing the XPath expression to compile.</param>
        /// <returns>An <see cref="XPathExpression"/> representing the compiled XPath expression.</returns>
        /// <exception cref="XPathException">The XPath expression is not valid.</exception>
        public override XPathExpression Compile(string xpath)
        {
            trace("Compile(" + xpath + ")");
            return base.Compile(xpath);
        }


        /// <summary>
        /// Selects the first XmlNode that matches the XPath expression.
        /// </summary>
        /// <param name="xpath">A <see cref="string"/> representing a valid XPath expression.</param>
        /// <returns>An <see cref="VelleliaXPathNavigator"/> positioned on the first node that matches the <see cref="string"/> expression provided in the *xpath* argument or null if no nodes match the expression.</returns>
        /// <exception cref="XPathException">An invalid XPath expression was entered.
        /// -or-
        /// **xpath* returns an XPath node-set expression.
        /// -or-
        /// Returns an XPath expression that evaluates to a number.
        /// -or-
        /// Returns an XPath expression that evaluates to a Boolean value.
        /// -or-
        /// Returns an XPath expression that evaluates to a String Value.</exception>
        public override XPathNavigator SelectSingleNode(string xpath)
        {
            trace("SelectSingleNode("+xpath+")");
            return base.SelectSingleNode(xpath);
        }


        /// <summary>
        /// Selects the first XmlNode that matches the XPath expression. Any prefixes found in the XPath expression are resolved using the supplied <see cref="IXmlNamespaceResolver"/>.
        /// </summary>
        /// <param name="xpath">A <see cref="string"/> representing a valid XPath expression.</param>
        /// <param name="resolver">An <see cref="IXmlNamespaceResolver"/> object used to resolve namespaces for prefixes in the XPath expression.</param>
        /// <returns>An <see cref="VelleliaXPathNavigator"/> positioned on the first node that matches the <see cref="string"/> expression provided in the *xpath* argument or null if no nodes match the expression.</returns>
        /// <exception cref="XPathException">An invalid XPath expression was entered.
        /// -or-
        /// **xpath** returns an XPath node-set expression.
        /// -or-
        /// Returns an XPath expression that evaluates to a number.
        /// -or-
        /// Returns an XPath expression that evaluates to a Boolean value.
        /// -or-
        /// Returns an XPath expression that evaluates to a String Value.</exception>
        public override XPathNavigator SelectSingleNode(string xpath, IXmlNamespaceResolver resolver)
        {
            trace("SelectSingleNode(" + xpath + ",)");
            return base.SelectSingleNode(xpath, resolver);
        }


        /// <summary>
        /// Selects the first node that matches the specified <see cref="XPathExpression"/>.
        /// </summary>
        /// <param name="expression">An <see cref="XPathExpression"/> containing a valid XPath expression.</param>
        /// <returns>An <see cref="XPathNavigator"/> positioned on the first matching node, or null if no nodes match the expression.</returns>
        /// <exception cref="XPathException">An invalid XPath expression was entered.</exception>
        public override XPathNavigator SelectSingleNode(XPathExpression expression)
        {
            trace("SelectSingleNode(" + expression + ")");
            return base.SelectSingleNode(expression);
        }


        #region Xml Navigator trace

        /// <summary>
        /// The body is empty, so the trace calls in this class do nothing. Note that the arguments
        /// are still concatenated into strings before each call.
        /// </summary>
        internal static void trace(string traceMessage)
        {
        }

        #endregion
    }
}
