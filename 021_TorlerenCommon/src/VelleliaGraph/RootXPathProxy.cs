using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Torleren.Common.Reflection;

namespace Torleren.Common.VelleliaGraph
{
    /// <summary>
    /// The root <see cref="XPathProxy"/> of the VelleliaGraph. Its elements are the proxies
    /// created by the root <see cref="IVelleliaXPathProxyProvider"/>s of the loaded assemblies.
    /// </summary>
    public class RootXPathProxy : XPathProxy
    {
        #region Fields
        /// <summary>
        /// The VelleliaGraph Providers
        /// </summary>
        private IVelleliaXPathProxyProvider[] providers;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RootXPathProxy"/> class.
        /// </summary>
        public RootXPathProxy() : base("Root", null, typeof(object), null) { }

        #endregion

        #region Non-default
        /// <summary>
        /// Gets the value which is return by the given xpath expression: the result set
        /// </summary>
        public override string Value
        {
            // The root carries no text of its own. Its content is the provider proxies added as
            // elements.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the VelleliaGraph Providers for this instance of the <see cref="RootXPathProxy"/>.
        /// Initializes the VelleliaGraph Providers if they are not yet initialized.
        /// </summary>
        protected override IVelleliaXPathProxyProvider[] XPathProxyProviders
        {
            get
            {
                // The providers are cached per instance. Each new RootXPathProxy scans the loaded
                // assemblies again on first use. If the scan throws, the field stays null and the
                // next read retries.
                if (providers == null) providers = getxPathProxyProviders();
                return providers;
            }
        }

        /// <summary>
        /// Returns the result's xpath node type
        /// </summary>
        public override XPathNodeType NodeType
        {
            get { return XPathNodeType.Root; }
        }

        /// <summary>
        /// Gets the current proxy's xpath text expression
        /// </summary>
        public override string CurrentXPath
        {
            get { return "";  }
        }
        #endregion 

        #region AddElements
        /// <summary>
        /// Gets the Elements provided by <see cref="IVelleliaXPathProxyProvider"/>.
        /// </summary>
        /// <param name="list">The list of proxies to add to.</param>
        protected override void AddElements(ICollection<XPathProxy> list)
        {
            // A failing provider is logged and skipped, so the other root proxies still appear.
            // Providers whose IsRootProvider is false add nothing at the root.
            foreach (IVelleliaXPathProxyProvider provider in XPathProxyProviders)
            {
                try
                {
                    if (provider.IsRootProvider)
                    {
                        XPathProxy proxy = provider.CreateProxy(this);
                        list.Add(proxy);
                    }
                }
                catch (Exception exception)
                {
                    Diagnostics.Write(exception);
                }
            }
        }
        #endregion

        #region helper methods

        /// <summary>
        /// Gets the <see cref="IVelleliaXPathProxyProvider"/>s provided by each
        /// loaded <see cref="VelleliaAssembly"/>.
        /// </summary>
        /// <returns>The providers found.</returns>
        private static IVelleliaXPathProxyProvider[] getxPathProxyProviders()
        {
            var list = new List<IVelleliaXPathProxyProvider>();
            // This call is not inside the try below. An exception from loading the assemblies
            // reaches the caller of XPathProxyProviders.
            VelleliaAssembly[] assemblies = AssemblyLoader.LoadAppDomainAssemblies();

            foreach (VelleliaAssembly assembly in assemblies)
            {
                // One assembly whose providers cannot be created is logged and skipped, so the
                // rest still contribute.
                try
                {
                    IVelleliaXPathProxyProvider[] providers = assembly.CreateInstances<IVelleliaXPathProxyProvider>();
                    list.AddRange(providers);
                }
                catch (Exception exception)
                {
                    Diagnostics.Write(
                        exception,
                        "An exception occurred whilst attempting to explore the VelleliaGraph.");
                }
            }

            return list.ToArray();
        }

        #endregion
    }
}
