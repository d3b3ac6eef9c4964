/*
 * Contract for a named table of diagnostic providers, where registering, unregistering and
 * refreshing each return a task, and a refresh yields a list of records.
 */
using System.Collections.Generic;

namespace Torleren.Platform.Tasks.Diagnostics
{
    public interface IDiagnosticTable<T> where T : DiagnosticRecord
    {
        string Name { get; }

        ITask Register(IDiagnosticProvider<T> provider);

        ITask UnRegister(IDiagnosticProvider<T> provider);

        ITask<IList<T>> Refresh();
    }
}
