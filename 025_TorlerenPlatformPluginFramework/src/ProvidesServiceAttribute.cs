using System;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Declares on a plugin a service interface that the plugin provides.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvidesServiceAttribute : TypeHolderAttribute
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="type">the service interface that the plugin provides</param>
        public ProvidesServiceAttribute(Type type)
            : base(type)
        {
        }
    }
}
