using System;

namespace Torleren.Common.Globalization
{
    /// <summary>
    /// Provides access to the Globalization resource namespace used in resource namespace of localized fields of localizable forms and user controls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceNamespaceAttribute : Attribute
    {
        private readonly string resourceNamespace;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceNamespaceAttribute"/> class.
        /// </summary>
        /// <param name="resourceNamespace">The resource namespace.</param>
        public ResourceNamespaceAttribute(string resourceNamespace)
        {
            this.resourceNamespace = resourceNamespace;
        }

        /// <summary>
        /// Gets the resource namespace.
        /// </summary>
        /// <value>The resource namespace.</value>
        public string ResourceNamespace
        {
            get { return resourceNamespace; }
        }
    }
}
