/*
 * Request to delete the schedule entry with the given id; the id is fixed at construction and
 * ToString appends it to the base text.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class DeleteScheduleData : ActionData
	{
		public DeleteScheduleData(int scheduleId) :
			base(ActionData.ActionType.DeleteSchedule)
		{
			ScheduleId = scheduleId;
		}

		public int ScheduleId
		{
			get;
			private set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
 
			sb.Append(", ScheduleId:");
			sb.Append(ScheduleId);

			return sb.ToString();
		}
	}
}
