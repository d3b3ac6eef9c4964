using System;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Custom attribute to indicate that the object is a plugin.  This attribute can be only applied
    /// for a class 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PluginAttribute : Attribute
    {
        /// <summary>
        /// Constructor is not private simpliy it does not need to be defined
        /// </summary>
        public PluginAttribute()
        {
            // No init required
        }
    }
}
