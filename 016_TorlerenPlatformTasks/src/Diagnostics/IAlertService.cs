/*
 * Declares a contract for raising and for resetting Alert objects.
 */
namespace Torleren.Platform.Tasks.Diagnostics
{
    public interface IAlertService
    {
        void RaiseAlert(Alert alert);
        void ResetAlert(Alert alert);
    }
}
