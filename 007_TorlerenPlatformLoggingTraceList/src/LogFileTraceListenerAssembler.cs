using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using System.Diagnostics;
using Microsoft.Practices.ObjectBuilder;

namespace Torleren.Platform.Logging.TraceListeners
{
    /// <summary>
    /// Assembles a TextWriterTraceListener instance.
    /// </summary>
    public class LogFileTraceListenerAssembler : TraceListenerAsssembler
    {
        /// <summary>
        /// Assembles a <see cref="T:System.Diagnostics.TraceListener"/> based on the given
        ///             configuration information.
        /// </summary>
        /// <param name="context">Context for the object build up.</param>
        /// <param name="objectConfiguration">Configuration for the <see cref="T:System.Diagnostics.TraceListener"/> to assemble.
        ///             </param>
        /// <param name="configurationSource">Containing configuration information.</param>
        /// <param name="reflectionCache">Reflection cache to accelerate configuration.</param>
        /// <returns>
        /// The assembled <see cref="T:System.Diagnostics.TraceListener"/>
        /// </returns>
        public override TraceListener Assemble(IBuilderContext context, TraceListenerData objectConfiguration, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            // The cast throws if the configuration is not LogFileTraceListenerData, so this
            // assembler must only be registered for that data type.
            LogFileTraceListenerData listenerData = (LogFileTraceListenerData)objectConfiguration;

            ILogFormatter logFormatter = base.GetFormatter(context, listenerData.Formatter, configurationSource, reflectionCache);

            var fileName = listenerData.FileName;
            // A global MaxFileSize of -1 means unset, so the listener's own configured size is
            // used; any other value, including 0, overrides it.
            var maxFileSize = LoggerSettings.Default.MaxFileSize != -1

                                  ? LoggerSettings.Default.MaxFileSize

                                  : listenerData.MaxFileSize;

            // Any negative global ArchiveFiles defers to the listener's ArchiveFile; otherwise
            // only a value of exactly 1 enables archiving, so 0 or 2 disable it.
            var rollFile = LoggerSettings.Default.ArchiveFiles < 0
                               ? listenerData.ArchiveFile
                               : LoggerSettings.Default.ArchiveFiles == 1;

            // As with file size, only -1 falls back to the listener's FlushPeriod; every other
            // global value wins.
            var flushPeriod = LoggerSettings.Default.FlushPeriod != -1

                                  ? LoggerSettings.Default.FlushPeriod

                                  : listenerData.FlushPeriod;

            TraceListener logFileTraceListener =
                new LogFileTraceListener(fileName, logFormatter, maxFileSize,
                                         rollFile, flushPeriod);

            return logFileTraceListener;
        }
    }
}
