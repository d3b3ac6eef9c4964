/*
 * Base for diagnostic records, each of which must supply its own ToString.
 */
namespace Torleren.Platform.Tasks.Diagnostics
{
    public abstract class DiagnosticRecord
    {
        public abstract override string ToString();
    }
}
