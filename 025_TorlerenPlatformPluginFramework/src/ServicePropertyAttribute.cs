using System;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Marks a property that is set from the service's element in the plugin configuration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ServicePropertyAttribute : Attribute
    {
        private string name;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the attribute or child element in the configuration.</param>
        public ServicePropertyAttribute(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets the name of the attribute or child element in the configuration.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets or sets whether the configuration must supply the value.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets the value used when the configuration supplies none.
        /// </summary>
        public object DefaultValue { get; set; }
    }
}
