/*
 * Carries the id of the special day to delete, and ToString appends that id to the base action
 * text. The id can still be changed after construction through its public setter.
 */
using System.Text;
namespace Torleren.Platform.Scheduling.Definitions
{
    public class DeleteSpecialDayData : ActionData
    {
        public DeleteSpecialDayData(int specialDayId)
            : base(ActionType.DeleteSpecialDay)
        {
            SpecialDayId = specialDayId;
        }

        public int SpecialDayId { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", SpecialDayId:");
            sb.Append(SpecialDayId);
            return (sb.ToString());
        }
    }
}
