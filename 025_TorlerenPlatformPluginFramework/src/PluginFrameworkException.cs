using System;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// The base of the exceptions that the plugin framework throws.
    /// </summary>
    public class PluginFrameworkException : Exception
    {
        public PluginFrameworkException(string message)
            : base(message)
        {
        }

        public PluginFrameworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A service could not be created or initialised.
    /// </summary>
    public class ServiceInitialisationException : PluginFrameworkException
    {
        public ServiceInitialisationException(string message)
            : base(message)
        {
        }

        public ServiceInitialisationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A plugin could not be started.
    /// </summary>
    public class CannotStartPluginException : PluginFrameworkException
    {
        public CannotStartPluginException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The plugin configuration could not be read.
    /// </summary>
    public class PluginConfigInvalidException : PluginFrameworkException
    {
        public PluginConfigInvalidException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The assembly at the alternate location does not have the configured name.
    /// </summary>
    public class IncorrectAssemblyNamePluginException : PluginFrameworkException
    {
        public IncorrectAssemblyNamePluginException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The loaded assembly does not match the configured name, culture or public key token.
    /// </summary>
    public class IncompatibleAssemblyPluginException : PluginFrameworkException
    {
        public IncompatibleAssemblyPluginException(string message)
            : base(message)
        {
        }
    }
}
