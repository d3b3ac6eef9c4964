/*
 * An action with no payload; its only content is the PersistXml action type.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
    public class PersistXmlData : ActionData
    {
        public PersistXmlData()
            : base(ActionType.PersistXml)
        {

        }
    }
}
