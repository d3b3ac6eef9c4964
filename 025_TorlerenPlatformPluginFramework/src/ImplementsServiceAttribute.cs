using System;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// custom attribute to apply any service actually implements any service interface
    /// which might have multiple implementations
    /// All the types implementing an interface must have this attribute declared to be
    /// recognised by plugin framework
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ImplementsServiceAttribute : TypeHolderAttribute
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="type">type that is implementer of a service interface</param>
        public ImplementsServiceAttribute(Type type)
            : base(type)
        {
        }
    }
}
