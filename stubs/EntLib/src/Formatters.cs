// Stand-in for the Enterprise Library 3.1 logging block (not served by any package registry):
// formatters and the configuration attribute that marks a formatter built from custom attributes.
using System;
using System.Collections.Specialized;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    public interface ILogFormatter
    {
        string Format(LogEntry log);
    }

    public abstract class LogFormatter : ILogFormatter
    {
        public abstract string Format(LogEntry log);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// Names the configuration data type of a formatter or listener.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Data of a custom formatter: it is built with the attributes of its configuration element
    /// other than name and type.
    /// </summary>
    public class CustomFormatterData
    {
        public CustomFormatterData(string name, Type type, NameValueCollection attributes)
        {
            Name = name;
            Type = type;
            Attributes = attributes;
        }

        public string Name { get; }

        public Type Type { get; }

        public NameValueCollection Attributes { get; }
    }
}
