using Torleren.Platform.Logging;

namespace Torleren.Platform.Tasks.Diagnostics
{
    /// <summary>
    /// Service used to look up Alert and Diagnostic information. Services also allow Logging and
    /// Message Queues to be raised.
    /// </summary>
    public interface IDiagnosticService
    {
        /// <summary>
        /// Gets the alerter that can be used to raise alert to operators.
        /// </summary>
        /// <value>The alerter.</value>
        IAlertService Alerter { get; }

        /// <summary>
        /// Gets the logger that can be used to write logging messages for use by support.
        /// </summary>
        /// <value>The logger.</value>
        ILogWriter Logger { get; }

        /// <summary>
        /// Gets the table that contains diagnostic information and the methors for working with table.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        IDiagnosticTable<T> GetTable<T>() where T : DiagnosticRecord;
    }
}
