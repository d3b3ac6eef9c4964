using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Torleren.Common.VelleliaGraph;
using Torleren.Common.Caching;

namespace Torleren.Common.Caching
{
	/// <summary>
	/// An XPath proxy (in the form XML) representing a cache.
	/// </summary>
	public class ICacheXPathProxy: XPathProxy
    {
        #region Construction
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ICacheXPathProxy"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="underlyingObject">The underlying object.</param>
        public ICacheXPathProxy(XPathProxy parent, object underlyingObject):
            base("ICache", parent, typeof(ICache), underlyingObject)
        {
        }
        
        #endregion
        
        /// <summary>
        /// Adds the elements.
        /// </summary>
        /// <param name="list">The list.</param>
        protected override void AddElements(ICollection<XPathProxy> list)
        {
            // Base elements are added first, so they come before the cache entries in the list.
            base.AddElements(list);
            
            // If the underlying object is not an ICache, only the base elements are produced and
            // no entries are added.
            ICache cache = UnderlyingObject as ICache;
            
            if (cache != null)
            {
                foreach (ICacheEntry entry in cache)
                {
                    XPathProxy item = new XPathProxy(
                        "ICacheEntry", this, typeof(ICacheEntry), entry);
                    // Each entry element carries its key as a "key" attribute. Two entries with
                    // equal keys produce two elements with the same attribute value.
                    item.AddAttribute(new AttributeXPathProxy(
                        "key", true, item, typeof(string), entry.Key));
                    list.Add(item);
                }
            }
        }
    }
}
