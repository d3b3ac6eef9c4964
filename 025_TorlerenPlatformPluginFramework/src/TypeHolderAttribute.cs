using System;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// This type is an abstract for all other holder attributes
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public abstract class TypeHolderAttribute : Attribute
    {
        /// <summary>
        /// type that an attribute holds
        /// </summary>
        private Type type;

        /// <summary>
        /// Constructor that takes a Type
        /// </summary>
        /// <param name="type">Type</param>
        protected TypeHolderAttribute(Type type)
        {
            // The type is stored as given, and null is accepted. Callers such as ImplementsService
            // lookups call ToString on it and would then throw.
            this.type = type;
        }

        /// <summary>
        /// returns the type that the attribute is holding
        /// </summary>
        public Type Type
        {
            get
            {
                return type;
            }
        }
    }
}
