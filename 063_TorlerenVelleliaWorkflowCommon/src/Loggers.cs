/*
 * Defines the log interface that activities write to, and its two writers. ActivityLogger sends
 * each message to the workflow trace source, tagged with the workflow instance id and the activity
 * name. TraceLogger sends it to System.Diagnostics.Trace, tagged with the activity name.
 * ActivitySupport.CreateLogger chooses between them once, depending on whether the workflow log is
 * enabled.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Diagnostics;

namespace Torleren.Vellelia.Workflow.Common
{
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

        /// <summary>
        /// The finished text is passed as the single argument of "{0}", so braces in it are not
        /// read as format items a second time.
        /// </summary>
        public void Verbose(string format, params object[] args) { Log.Verbose("{0}", Prefix(format, args)); }
        public void Information(string format, params object[] args) { Log.Information("{0}", Prefix(format, args)); }
        public void Warning(string format, params object[] args) { Log.Warning("{0}", Prefix(format, args)); }
        public void Error(string format, params object[] args) { Log.Error("{0}", Prefix(format, args)); }

        private string Prefix(string format, object[] args)
        {
            // Example: instance id g, activity 'Send', format 'Sent {0}' with argument 3 gives
            // '[g] Send: Sent 3'. With null or no arguments the format is used as it stands, so
            // its braces need no escaping.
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

        /// <summary>
        /// Trace has no verbose call, so Verbose writes a line in the category 'Verbose'; the other
        /// levels use Trace's information, warning and error calls.
        /// </summary>
        public void Verbose(string format, params object[] args) { Trace.WriteLine(Text(format, args), "Verbose"); }
        public void Information(string format, params object[] args) { Trace.TraceInformation(Text(format, args)); }
        public void Warning(string format, params object[] args) { Trace.TraceWarning(Text(format, args)); }
        public void Error(string format, params object[] args) { Trace.TraceError(Text(format, args)); }

        private string Text(string format, object[] args)
        {
            // The same text as ActivityLogger without the instance id, for example 'Send: Sent 3'.
            return activity.Name + ": " + Log.Format(format, args);
        }
    }
}
