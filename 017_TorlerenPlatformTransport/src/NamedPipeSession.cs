using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Implements the named pipeclient side.
    /// </summary>
    public class NamedPipeSession: SessionHost
    {
        public NamedPipeSession(
            string name, 
            ITaskQueue taskQueue, 
            MessageVersion requestedMessageVersion,
            IDiagnosticService diagnostics) :
            base(name, taskQueue, requestedMessageVersion, diagnostics)
        {
        }

        /// <summary>
        /// Gets the diagnostic record for this object.
        /// </summary>
        /// <returns>The diagnostic rercord for this object.</returns>
        protected override SessionDiagnosticRecord GetSessionDiagnosticRecord()
        {
            // Same record as the base, with its Type set so named-pipe sessions can be told apart
            // in diagnostics.
            var record = base.GetSessionDiagnosticRecord();
            record.Type = "Named Pipe";
            return record;
        }
    }
}
