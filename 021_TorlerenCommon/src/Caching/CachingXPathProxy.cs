using System.Collections.Generic;
using Torleren.Common.VelleliaGraph;
using Torleren.Common.Caching;

namespace Torleren.Common.Caching
{
    /// <summary>
    /// Represents an <see cref="XPathProxy"/> for the caches.
    /// </summary>
    /// <seealso cref="ICache"/>
    /// <seealso cref="ICacheXPathProxy"/>
    public class CachingXPathProxy : XPathProxy, IVelleliaXPathProxyProvider, IVelleliaXPathProxyCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CachingXPathProxy"/> class.
        /// </summary>
        public CachingXPathProxy() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingXPathProxy"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        protected CachingXPathProxy(XPathProxy parent)
            : base("Caching", parent, typeof(CacheFactory), null)
        {
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public override string Value
        {
            // This node has no text value of its own; its content is its child cache elements.
            get { return string.Empty; }
        }

        /// <summary>
        /// Adds the child elements to the specified list.
        /// </summary>
        /// <param name="list">The list.</param>
        protected override void AddElements(ICollection<XPathProxy> list)
        {
            base.AddElements(list);

            XPathProxy cacheProxy;

            // Adds one child per cache registered at the time of the call, each with a name
            // attribute, so the view follows the current cache set.
            foreach (ICache cache in CacheFactory.Caches)
            {
                cacheProxy = new ICacheXPathProxy(this, cache);
                cacheProxy.AddAttribute(new AttributeXPathProxy("name", true, cacheProxy, typeof(string), cache.Name));
                list.Add(cacheProxy);
            }
        }

        #region IVelleliaXPathProxyProvider Members

        /// <summary>
        /// Gets a value indicating whether this instance is root provider.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is root provider; otherwise, <c>false</c>.
        /// </value>
        public bool IsRootProvider
        {
            // Always true, so this proxy is offered as a top-level node.
            get { return true; }
        }

        #endregion

        #region IVelleliaXPathProxyCreator Members

        /// <summary>
        /// Creates a new instance of the <see cref="XPathProxy"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public XPathProxy CreateProxy(XPathProxy parent)
        {
            return new CachingXPathProxy(parent);
        }

        #endregion
    }
}
