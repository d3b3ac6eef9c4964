/*
 * Request to look up the resource name for a schedule id; ScheduleId is the fixed input and
 * ResourceName the settable answer, which stays null until assigned.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class GetResourceNameData : ActionData
	{
		public GetResourceNameData(int scheduleId) :
			base(ActionData.ActionType.GetResourceName)
		{
			ScheduleId = scheduleId;
		}

		public int ScheduleId
		{
			get;
			private set;
		}

		public string ResourceName
		{
			get;
			set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

			sb.Append(", ScheduleId:");
			sb.Append(ScheduleId);

			sb.Append(", ResourceName:");
			sb.Append(ResourceName);

			return sb.ToString();
		}
	}
}
