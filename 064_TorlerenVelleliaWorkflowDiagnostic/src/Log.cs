using System;
using System.Diagnostics;
using System.Globalization;

namespace Torleren.Vellelia.Workflow.Diagnostics
{
    /// <summary>
    /// The log of workflow activities: a trace source named "Torleren.Vellelia.Workflow". IsEnabled says whether
    /// it writes anything at all.
    /// </summary>
    public static class Log
    {
        private static readonly TraceSource source = new TraceSource("Torleren.Vellelia.Workflow", SourceLevels.Information);

        /// <summary>Whether the log writes anywhere: its switch is on and a listener is configured for it.</summary>
        public static bool IsEnabled
        {
            get
            {
                if (source.Switch.Level == SourceLevels.Off) return false;
                foreach (TraceListener listener in source.Listeners)
                {
                    if (!(listener is DefaultTraceListener)) return true;
                }
                return false;
            }
        }

        public static void Verbose(string format, params object[] args)
        {
            Write(TraceEventType.Verbose, format, args);
        }

        public static void Information(string format, params object[] args)
        {
            Write(TraceEventType.Information, format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            Write(TraceEventType.Warning, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write(TraceEventType.Error, format, args);
        }

        public static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static void Write(TraceEventType type, string format, object[] args)
        {
            source.TraceEvent(type, 0, Format(format, args));
        }
    }

    /// <summary>The product-wide log that activities write to when the workflow log is not at hand.</summary>
    public static class VelleliaLogger
    {
        public static void Verbose(string format, params object[] args) { Log.Verbose(format, args); }
        public static void Information(string format, params object[] args) { Log.Information(format, args); }
        public static void Warning(string format, params object[] args) { Log.Warning(format, args); }
        public static void Error(string format, params object[] args) { Log.Error(format, args); }
    }
}
