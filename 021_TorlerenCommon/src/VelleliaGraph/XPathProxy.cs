/*
 * Presents an arbitrary object graph as a tree of XPath-style nodes, where each proxy wraps an
 * object together with its declared type. Child elements are built lazily on first use: one
 * "Field" node for each static or instance field, plus a "BaseType" node that re-wraps the same
 * object as its base class. Attributes come from the overridable AddAttributes and from
 * AddAttribute. Each proxy keeps a cursor into its own element and attribute lists. Sibling moves
 * are delegated to the parent's element cursor, and every proxy in one tree shares the root's
 * NameTable.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace Torleren.Common.VelleliaGraph
{
    public class XPathProxy
    {
        /// <summary>
        /// Name and type are required, but the wrapped object may be null, and then only static
        /// fields become children. A root creates a fresh NameTable, children reuse their parent's,
        /// and the stored name is the atomized string that table returns.
        /// </summary>
        public XPathProxy(string name, XPathProxy parent, Type underlyingObjectType, object underlyingObject)
        {
            ArgumentCheck.IsNotNullOrEmpty(name, "name");
            ArgumentCheck.IsNotNull(underlyingObjectType, "underlyingObjectType");

            this.underlyingObjectType = underlyingObjectType;
            this.underlyingObject = underlyingObject;
            this.parent = parent;
            nameTable = (parent != null) ? parent.NameTable : new NameTable();
            this.name = nameTable.Add(name);
        }

        /// <summary>
        /// Leaves every field at its default, so Name, the type and the NameTable are null, and the
        /// base AddElements adds no children.
        /// </summary>
        public XPathProxy()
        {
        }

        public int AttributePosition
        {
            get { return attributePosition; }
        }

        public int ElementPosition
        {
            get { return elementPosition; }
        }

        public string LocalName
        {
            get { return name; }
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Reads only attributes that are already built or added and does not build them, so before
        /// that point it returns the element name.
        /// </summary>
        public object Id
        {
            get
            {
                if (attributeList != null)
                {
                    foreach (XPathProxy proxy in attributeList)
                    {
                        AttributeXPathProxy attribute = proxy as AttributeXPathProxy;

                        if (attribute != null && attribute.IsId)
                        {
                            return attribute.underlyingObject;
                        }
                    }
                }

                // For now we will default to the name of the element.
                return name;
            }
        }

        public virtual XPathNodeType NodeType
        {
            get { return XPathNodeType.Element; }
        }

        public XPathProxy Parent
        {
            get { return parent; }
        }

        public object UnderlyingObject
        {
            get { return underlyingObject; }
        }

        /// <summary>
        /// The branch follows the declared type rather than the runtime one, so a DateTime held in
        /// a field declared as object is rendered with ToString. A null object yields the literal
        /// text "&lt;null&gt;".
        /// </summary>
        public virtual string Value
        {
            get
            {
                string value;

                if (UnderlyingObject != null)
                {
                    if (UnderlyingObjectType == typeof(DateTime))
                    {
                        value = DateTimeHelper.ToIso8601String((DateTime)UnderlyingObject);
                    }
                    else
                    {
                        value = UnderlyingObject.ToString();
                    }
                }
                else
                {
                    value = "<null>";
                }

                return value;
            }
        }

        internal NameTable NameTable
        {
            get { return nameTable; }
        }

        /// <summary>
        /// Asks up the parent chain. On a proxy with no parent, a subclass has to override this,
        /// because the base getter has no parent to ask.
        /// </summary>
        protected virtual IVelleliaXPathProxyProvider[] XPathProxyProviders
        {
            get { return parent.XPathProxyProviders; }
        }

        /// <summary>
        /// Forces the lazy attribute build, which also moves attributePosition from -1 to 0.
        /// </summary>
        public bool HasAttributes
        {
            get 
            {
                buildAttributeList();
                return attributeList.Count > 0;
            }
        }

        public bool HasChildren
        {
            get 
            {
                buildElementList();
                return elementList.Count > 0;
            }
        }

        public virtual bool HasText
        {
            get { return false; }
        }

        public virtual string CurrentXPath
        {
            get
            {
                string attrString = "";

                if (attributeList != null)
                {
                    foreach (XPathProxy proxy in attributeList)
                    {
                        attrString += proxy.Name + "=\"" + proxy.Value + "\"";
                    }

                    if (attrString.Length > 0)
                    {
                        attrString = "[@" + attrString + "]";
                    }
                }

                return (Parent != null ? Parent.CurrentXPath : "") + "/" + Name + attrString;
            }
        }

        public Type UnderlyingObjectType
        {
            get { return underlyingObjectType; }
        }

        public XPathProxy MoveToFirstAttribute()
        {
            buildAttributeList();

            XPathProxy attrProxy = moveToAttribute(0);

            return attrProxy;
        }

        public XPathProxy MoveToFirstChild()
        {
            XPathProxy nodeProxy = MoveToFirstElement();

            if (nodeProxy != null)
            {
                return nodeProxy;
            }

            return null;
        }

        public XPathProxy MoveToFirstElement()
        {
            buildElementList();

            XPathProxy nodeProxy = moveToElement(0);

            return nodeProxy;
        }

        /// <summary>
        /// Moves the parent's element cursor rather than anything on this node, so the result is
        /// correct only while the parent's elementPosition still points at this node.
        /// </summary>
        public XPathProxy MoveToNext()
        {
            VelleliaXPathNavigator.trace("XPathProxy.MoveToNext() - Parent is null:" + (Parent == null));

            if (Parent != null)
            {
                XPathProxy proxy = Parent.MoveToNextElement();

                return proxy;
            }

            return null;
        }

        /// <summary>
        /// Right after the lazy build the position is 0, so calling this before
        /// MoveToFirstAttribute skips index 0. After Reset the position is -1, and this returns
        /// index 0.
        /// </summary>
        public virtual XPathProxy MoveToNextAttribute()
        {
            buildAttributeList();

            XPathProxy attrProxy = moveToAttribute(attributePosition + 1);

            return attrProxy;
        }

        public XPathProxy MoveToNextElement()
        {
            buildElementList();
            XPathProxy nodeProxy = moveToElement(elementPosition + 1);

            return nodeProxy;
        }

        public XPathProxy MoveToPrevious()
        {
            if (Parent != null)
            {
                XPathProxy proxy = Parent.MoveToPreviousElement();

                return proxy;
            }

            return null;
        }

        public XPathProxy MoveToPreviousElement()
        {
            buildElementList();
            XPathProxy nodeProxy = moveToElement(elementPosition - 1);

            return nodeProxy;
        }

        /// <summary>
        /// Only rewinds the cursors; the built lists are kept and are not rebuilt.
        /// </summary>
        public void Reset()
        {
            elementPosition = -1;
            attributePosition = -1;
        }

        /// <summary>
        /// Builds first, so attributes from AddAttributes precede the added one and are not lost to
        /// a later build.
        /// </summary>
        public void AddAttribute(XPathProxy attribute)
        {
            buildAttributeList();
            attributeList.Add(attribute);
        }

        protected virtual void AddAttributes(ICollection<XPathProxy> list)
        {
        }

        /// <summary>
        /// Primitives, enums, strings and DateTime are treated as leaves with no child elements.
        /// </summary>
        protected virtual void AddElements(ICollection<XPathProxy> list)
        {
            if (underlyingObjectType != null && !underlyingObjectType.IsPrimitive && !underlyingObjectType.IsEnum &&
                underlyingObjectType != typeof (string) && underlyingObjectType != typeof (DateTime))
            {
                addFields(list);
            }
        }

        void addFields(ICollection<XPathProxy> list)
        {
            addFields(list, underlyingObjectType);
        }

        /// <summary>
        /// Static fields are read with a null target, so they appear even when the wrapped object
        /// is null. The BaseType node wraps the same object again, and its fields expand only when
        /// that node is itself explored. The chain ends where BaseType is null.
        /// </summary>
        void addFields(ICollection<XPathProxy> list, Type probeType)
        {
            if (probeType != null)
            {
                // Get the fields
                FieldInfo[] fields = probeType.GetFields(
                    BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                foreach (FieldInfo field in fields)
                {
                    if (field.IsStatic)
                    {
                        object value = field.GetValue(null);
                        XPathProxy fieldProxy = new FieldXPathProxy(this, field.FieldType, value);
                        fieldProxy.AddAttribute(new AttributeXPathProxy("name", true, fieldProxy, typeof (string), field.Name));

                        list.Add(fieldProxy);
                    }
                    else if (underlyingObject != null)
                    {
                        object value = field.GetValue(underlyingObject);
                        XPathProxy fieldProxy = new FieldXPathProxy(this, field.FieldType, value);
                        fieldProxy.AddAttribute(new AttributeXPathProxy("name", true, fieldProxy, typeof (string), field.Name));

                        list.Add(fieldProxy);
                    }
                }

                // Add base type
                Type baseType = probeType.BaseType;
                if (baseType != null)
                {
                    XPathProxy baseProxy = new XPathProxy("BaseType", this, baseType, underlyingObject);

                    baseProxy.AddAttribute(new AttributeXPathProxy("name", true, baseProxy, typeof (string), baseType.Name));

                    list.Add(baseProxy);
                }
            }
        }

        /// <summary>
        /// Runs at most once per proxy, because a non-null list is never rebuilt.
        /// </summary>
        void buildAttributeList()
        {
            if (attributeList == null)
            {
                List<XPathProxy> newAttributeList = new List<XPathProxy>();

                AddAttributes(newAttributeList);

                attributeList = newAttributeList;
                attributePosition = 0;
            }
        }

        void buildElementList()
        {
            if (elementList == null)
            {
                List<XPathProxy> newElementList = new List<XPathProxy>();

                AddElements(newElementList);

                elementList = newElementList;
                elementPosition = 0;
            }
        }

        XPathProxy moveToAttribute(int index)
        {
            if (index >= 0 && index < attributeList.Count)
            {
                attributePosition = index;
                return attributeList[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An out-of-range index returns null and leaves the cursor unchanged. For example, at
        /// position 0 in a one-element list, MoveToNextElement asks for index 1, gets null, and the
        /// position stays 0.
        /// </summary>
        XPathProxy moveToElement(int index)
        {
            VelleliaXPathNavigator.trace(string.Format("XPathProxy.moveToElement() index:{0}, elementList.Count:{1}", index, elementList.Count));

            if (index >= 0 && index < elementList.Count)
            {
                elementPosition = index;
                return elementList[index];
            }
            else
            {
                return null;
            }
        }

        readonly object underlyingObject;
        readonly NameTable nameTable;
        readonly XPathProxy parent;
        readonly string name;
        List<XPathProxy> attributeList;
        List<XPathProxy> elementList;
        readonly Type underlyingObjectType;

        /// <summary>
        /// Both cursors stay -1 until their list is built, which sets them to 0.
        /// </summary>
        int attributePosition = -1;
        int elementPosition = -1;
    }

    /// <summary>
    /// Every field node has the same element name "Field" and is told apart only by the "name"
    /// attribute added in addFields.
    /// </summary>
    public class FieldXPathProxy : XPathProxy
    {
        public FieldXPathProxy(XPathProxy parent, Type underlyingObjectType, object underlyingObject)
            : base("Field", parent, underlyingObjectType, underlyingObject)
        {
        }
    }
}
