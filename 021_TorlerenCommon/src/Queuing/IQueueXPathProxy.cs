using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Torleren.Common.VelleliaGraph;

namespace Torleren.Common.Queuing
{
    /// <summary>
    /// A custom xml-proxy for the <see cref="IQueue"/>. It adds a child <code>XPathProxy</code> named
    /// <code>IQueueEntry</code> for each entry of the queue, with an index attribute.
    /// </summary>
    public class IQueueXPathProxy : XPathProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IQueueXPathProxy"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="underlyingObject">The underlying object.</param>
        public IQueueXPathProxy(XPathProxy parent, object underlyingObject)
            : base("IQueue", parent, typeof(IQueue), underlyingObject) { }

        /// <summary>
        /// Returns a collection of child nodes that are attached to this xpath result
        /// </summary>
        /// <param name="list">The list of proxies to add to.</param>
        protected override void AddElements(ICollection<XPathProxy> list)
        {
            // Base elements are added first, so the queue entries follow whatever the base class
            // lists.
            base.AddElements(list);

            // Get the queue of the given proxy
            IQueue iQueue = UnderlyingObject as IQueue;

            // Make a new proxy object for each element in the queue
            if (iQueue != null)
            {
                // create a proxy for each element of a collection and add as a children of this proxy
                int index = 0;
                // The index is zero-based and follows the queue's enumeration order. When
                // UnderlyingObject is not an IQueue, only the base elements are listed.
                foreach (var obj in iQueue)
                {
                    // Get the type of the element
                    Type type = (obj == null ? typeof(object) : obj.GetType());

                    // Create a proxy object of this element of a the iQueue collection
                    var item = new XPathProxy("IQueueEntry", this, type, obj);
                    // The index is stored as text, so XPath predicates compare it as a string,
                    // e.g. @index='0'.
                    item.AddAttribute(new AttributeXPathProxy("index", true, item, typeof(string), index.ToString()));

                    // add to result set 
                    list.Add(item); index++;
                }
            }
        }
    }
}
