/*
 * An alert service whose raise and reset methods do nothing, discarding every alert.
 */
namespace Torleren.Platform.Tasks.Diagnostics
{
    internal class NullAlerter : IAlertService
    {
        public void RaiseAlert(Alert alert)
        {
           
        }

        public void ResetAlert(Alert alert)
        {
        }
    }
}
