/*
 * An action with no payload; its only content is the StopSynchronisation action type.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
    public class StopSynchronisationData : ActionData
    {
        public StopSynchronisationData()
            : base(ActionType.StopSynchronisation)
        {

        }
    }
}
