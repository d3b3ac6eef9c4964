using System;
using System.Diagnostics;
using System.Globalization;
using System.Workflow.ComponentModel;

namespace Torleren.Vellelia.Workflow.Diagnostics
{
    /// <summary>
    /// The log of workflow activities: a trace source named after this assembly. IsEnabled says whether
    /// it writes anything at all.
    /// </summary>
    public static class Log
    {
        private static readonly TraceSource source = new TraceSource("Torleren.Vellelia.Workflow", SourceLevels.Information);

        public static TraceSource Source
        {
            get { return source; }
        }

        public static bool IsEnabled
        {
            get { return source.Switch.Level != SourceLevels.Off && source.Listeners.Count > 0; }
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

        internal static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static void Write(TraceEventType type, string format, object[] args)
        {
            source.TraceEvent(type, 0, Format(format, args));
        }
    }

    /// <summary>What an activity writes to its log.</summary>
    public interface ILogger
    {
        void Verbose(string format, params object[] args);
        void Information(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Error(string format, params object[] args);
    }

    /// <summary>
    /// Writes to the workflow log, each line with the activity's name and its workflow instance.
    /// </summary>
    public class ActivityLogger : ILogger
    {
        private readonly Activity activity;
        private readonly Guid instanceId;

        public ActivityLogger(Activity activity, Guid instanceId)
        {
            this.activity = activity;
            this.instanceId = instanceId;
        }

        public void Verbose(string format, params object[] args) { Log.Verbose("{0}", Prefix(format, args)); }
        public void Information(string format, params object[] args) { Log.Information("{0}", Prefix(format, args)); }
        public void Warning(string format, params object[] args) { Log.Warning("{0}", Prefix(format, args)); }
        public void Error(string format, params object[] args) { Log.Error("{0}", Prefix(format, args)); }

        private string Prefix(string format, object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1}: {2}", instanceId, activity.Name, Log.Format(format, args));
        }
    }

    /// <summary>
    /// Writes to System.Diagnostics.Trace, each line with the activity's name; used while the workflow
    /// log is not enabled.
    /// </summary>
    public class TraceLogger : ILogger
    {
        private readonly Activity activity;

        public TraceLogger(Activity activity)
        {
            this.activity = activity;
        }

        public void Verbose(string format, params object[] args) { Trace.WriteLine(Text(format, args), "Verbose"); }
        public void Information(string format, params object[] args) { Trace.TraceInformation(Text(format, args)); }
        public void Warning(string format, params object[] args) { Trace.TraceWarning(Text(format, args)); }
        public void Error(string format, params object[] args) { Trace.TraceError(Text(format, args)); }

        private string Text(string format, object[] args)
        {
            return activity.Name + ": " + Log.Format(format, args);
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
