// Stand-in for the Enterprise Library 3.1 logging block (not served by any package registry):
// configuration sources, the loggingConfiguration section, listener data and assemblers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.ObjectBuilder
{
    /// <summary>
    /// Context of one build-up of configured objects.
    /// </summary>
    public interface IBuilderContext
    {
    }

    internal class BuilderContext : IBuilderContext
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource
    {
        ConfigurationSection GetSection(string sectionName);
    }

    /// <summary>
    /// The configuration file of the running program.
    /// </summary>
    public class SystemConfigurationSource : IConfigurationSource
    {
        public ConfigurationSection GetSection(string sectionName)
        {
            return ConfigurationManager.GetSection(sectionName) as ConfigurationSection;
        }
    }

    /// <summary>
    /// A configuration file given by its path.
    /// </summary>
    public class FileConfigurationSource : IConfigurationSource
    {
        private readonly System.Configuration.Configuration configuration;

        public FileConfigurationSource(string configurationFilepath)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = configurationFilepath;
            configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        public ConfigurationSection GetSection(string sectionName)
        {
            return configuration.GetSection(sectionName);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder
{
    /// <summary>
    /// Names the assembler that builds an object from a configuration data type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AssemblerAttribute : Attribute
    {
        public AssemblerAttribute(Type assemblerType)
        {
            AssemblerType = assemblerType;
        }

        public Type AssemblerType { get; }
    }

    /// <summary>
    /// Keeps the attributes already looked up on configured types.
    /// </summary>
    public class ConfigurationReflectionCache
    {
        private readonly ConcurrentDictionary<Tuple<Type, Type>, Attribute> attributes =
            new ConcurrentDictionary<Tuple<Type, Type>, Attribute>();

        public T GetCustomAttribute<T>(Type type) where T : Attribute
        {
            return (T)attributes.GetOrAdd(Tuple.Create(type, typeof(T)), key => key.Item1.GetCustomAttribute<T>(false));
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Configuration of one trace listener: the element's attributes fill the properties of the
    /// same names (case ignored) of the data type that listenerDataType names.
    /// </summary>
    public class TraceListenerData
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string ListenerDataType { get; set; }
    }

    /// <summary>
    /// Builds a trace listener from its configuration data.
    /// </summary>
    public abstract class TraceListenerAsssembler
    {
        public abstract TraceListener Assemble(IBuilderContext context, TraceListenerData objectConfiguration, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache);

        protected ILogFormatter GetFormatter(IBuilderContext context, string formatterName, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            if (string.IsNullOrEmpty(formatterName))
            {
                return null;
            }
            return LoggingSettings.GetLoggingSettings(configurationSource).CreateFormatter(formatterName, reflectionCache);
        }
    }

    /// <summary>
    /// The loggingConfiguration section: formatters, listeners, categorySources and the
    /// allEvents special source, each naming its listeners.
    /// </summary>
    public class LoggingSettings : ConfigurationSection
    {
        public const string SectionName = "loggingConfiguration";

        private XElement section = new XElement(SectionName);

        public static LoggingSettings GetLoggingSettings(IConfigurationSource configurationSource)
        {
            return configurationSource.GetSection(SectionName) as LoggingSettings;
        }

        /// <summary>
        /// Keeps the whole section as raw XML, which Elements and the Create methods read on
        /// demand. Enterprise Library's LoggingSettings instead maps the section onto typed
        /// configuration properties and element collections.
        /// </summary>
        protected override void DeserializeSection(XmlReader reader)
        {
            section = XElement.Load(reader);
        }

        internal IEnumerable<XElement> Elements(string collection)
        {
            XElement element = section.Element(collection);
            return element == null ? Enumerable.Empty<XElement>() : element.Elements();
        }

        private XElement Element(string collection, string name)
        {
            XElement element = Elements(collection).FirstOrDefault(e => e.Name == "add" && (string)e.Attribute("name") == name);
            if (element == null)
            {
                throw new ConfigurationErrorsException(string.Format("The {0} of {1} has no entry named \"{2}\".", collection, SectionName, name));
            }
            return element;
        }

        private static Type GetType(XElement element, string attribute)
        {
            return System.Type.GetType((string)element.Attribute(attribute), true);
        }

        internal ILogFormatter CreateFormatter(string name, ConfigurationReflectionCache reflectionCache)
        {
            XElement element = Element("formatters", name);
            Type type = GetType(element, "type");
            ConfigurationElementTypeAttribute elementType = reflectionCache.GetCustomAttribute<ConfigurationElementTypeAttribute>(type);
            if (elementType == null || elementType.ConfigurationType != typeof(CustomFormatterData))
            {
                return (ILogFormatter)Activator.CreateInstance(type);
            }

            NameValueCollection attributes = new NameValueCollection();
            foreach (XAttribute attribute in element.Attributes().Where(a => a.Name != "name" && a.Name != "type"))
            {
                attributes[attribute.Name.LocalName] = attribute.Value;
            }
            CustomFormatterData data = new CustomFormatterData(name, type, attributes);
            return (ILogFormatter)Activator.CreateInstance(data.Type, data.Attributes);
        }

        internal TraceListener CreateListener(string name, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            XElement element = Element("listeners", name);
            if (element.Attribute("listenerDataType") == null)
            {
                // A listener without data type is made by its default constructor and gets the
                // named formatter through its Formatter property.
                TraceListener listener = (TraceListener)Activator.CreateInstance(GetType(element, "type"));
                listener.Name = name;
                PropertyInfo formatter = listener.GetType().GetProperty("Formatter");
                string formatterName = (string)element.Attribute("formatter");
                if (formatter != null && !string.IsNullOrEmpty(formatterName))
                {
                    formatter.SetValue(listener, CreateFormatter(formatterName, reflectionCache));
                }
                return listener;
            }

            Type dataType = GetType(element, "listenerDataType");
            TraceListenerData data = (TraceListenerData)Activator.CreateInstance(dataType);
            foreach (XAttribute attribute in element.Attributes())
            {
                PropertyInfo property = dataType.GetProperty(attribute.Name.LocalName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite)
                {
                    throw new ConfigurationErrorsException(string.Format("{0} has no property \"{1}\".", dataType.Name, attribute.Name));
                }
                property.SetValue(data, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(attribute.Value));
            }

            AssemblerAttribute assembler = reflectionCache.GetCustomAttribute<AssemblerAttribute>(dataType);
            if (assembler == null)
            {
                throw new ConfigurationErrorsException(string.Format("{0} names no assembler.", dataType.Name));
            }
            TraceListener assembled = ((TraceListenerAsssembler)Activator.CreateInstance(assembler.AssemblerType))
                .Assemble(new BuilderContext(), data, configurationSource, reflectionCache);
            assembled.Name = name;
            return assembled;
        }
    }
}
