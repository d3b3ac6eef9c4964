// Stand-in for the Enterprise Library 3.1 logging block (not served by any package registry):
// the writer that builds the configured listeners and hands each entry to the listeners of its
// categories and of the allEvents special source.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// Builds a log source for each category source and allEvents special source of the logging
    /// settings, sharing each named listener among the sources that name it. Write takes the
    /// sources of the entry's categories, skipping unknown ones, then the allEvents sources. It
    /// passes over any source whose level shares no bit with the entry's severity, and hands the
    /// entry at most once to each listener, holding that listener's lock meanwhile. Dispose
    /// disposes every listener built.
    /// </summary>
    public class LogWriter : IDisposable
    {
        private class LogSource
        {
            public string Name;
            public SourceLevels Level;
            public List<TraceListener> Listeners = new List<TraceListener>();
        }

        private readonly Dictionary<string, LogSource> categorySources = new Dictionary<string, LogSource>(StringComparer.OrdinalIgnoreCase);
        private readonly List<LogSource> allEvents = new List<LogSource>();
        private readonly Dictionary<string, TraceListener> listeners = new Dictionary<string, TraceListener>();

        /// <summary>
        /// Builds the formatters and listeners of the loggingConfiguration section of the source;
        /// without that section, entries go nowhere.
        /// </summary>
        public LogWriter(IConfigurationSource configurationSource)
        {
            LoggingSettings settings = LoggingSettings.GetLoggingSettings(configurationSource);
            if (settings == null)
            {
                return;
            }

            ConfigurationReflectionCache reflectionCache = new ConfigurationReflectionCache();
            foreach (XElement element in settings.Elements("categorySources").Where(e => e.Name == "add"))
            {
                LogSource source = CreateSource(element, settings, configurationSource, reflectionCache);
                categorySources[source.Name] = source;
            }
            foreach (XElement element in settings.Elements("specialSources").Where(e => e.Name == "allEvents"))
            {
                allEvents.Add(CreateSource(element, settings, configurationSource, reflectionCache));
            }
        }

        private LogSource CreateSource(XElement element, LoggingSettings settings, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            LogSource source = new LogSource();
            source.Name = (string)element.Attribute("name") ?? string.Empty;
            string level = (string)element.Attribute("switchValue");
            source.Level = string.IsNullOrEmpty(level) ? SourceLevels.All : (SourceLevels)Enum.Parse(typeof(SourceLevels), level, true);
            XElement sourceListeners = element.Element("listeners");
            if (sourceListeners != null)
            {
                foreach (XElement reference in sourceListeners.Elements("add"))
                {
                    string name = (string)reference.Attribute("name");
                    TraceListener listener;
                    if (!listeners.TryGetValue(name, out listener))
                    {
                        listener = settings.CreateListener(name, configurationSource, reflectionCache);
                        listeners.Add(name, listener);
                    }
                    source.Listeners.Add(listener);
                }
            }
            return source;
        }

        /// <summary>
        /// Hands the entry once to each listener of a source that takes its category and
        /// whose switch lets its severity through.
        /// </summary>
        public void Write(LogEntry entry)
        {
            IEnumerable<LogSource> sources = entry.Categories
                .Select(category => { LogSource source; categorySources.TryGetValue(category, out source); return source; })
                .Where(source => source != null)
                .Concat(allEvents);

            HashSet<TraceListener> done = new HashSet<TraceListener>();
            foreach (LogSource source in sources)
            {
                if (((int)source.Level & (int)entry.Severity) == 0)
                {
                    continue;
                }
                foreach (TraceListener listener in source.Listeners.Where(done.Add))
                {
                    lock (listener)
                    {
                        listener.TraceData(new TraceEventCache(), source.Name, entry.Severity, 0, entry);
                    }
                }
            }
        }

        public void Dispose()
        {
            foreach (TraceListener listener in listeners.Values)
            {
                listener.Dispose();
            }
        }
    }
}
