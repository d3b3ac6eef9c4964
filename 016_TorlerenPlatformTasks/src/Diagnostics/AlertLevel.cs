/*
 * Four alert severity levels, with underlying values 0 (Information) through 3 (Critical).
 */
namespace Torleren.Platform.Tasks.Diagnostics
{
    public enum AlertLevel
    {
        Information,
        Warning,
        Error,
        Critical
    }
}
