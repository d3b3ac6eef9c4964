namespace Torleren.Platform.Tasks.Diagnostics
{
    /// <summary>
    /// Interface that can be implemented to pass into the DiagnosticService that
    /// can publish diagnostic information 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IDiagnosticProvider<T> where T : DiagnosticRecord
    {
        /// <summary>
        /// Tables use the key to identify a provider; providers that share a key replace each
        /// other.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// The returned task carries the record in Prop1 once it has executed.
        /// </summary>
        ITask<T> GetDiagnosticRecord();
    }
}
