using System;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Marks a class that implements services of a plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ServiceImplementerAttribute : Attribute
    {
        public ServiceImplementerAttribute()
        {
        }
    }
}
