/*
 * Request to change the state, start, end and description of the schedule entry with the given id.
 * As in AddScheduleData only the description is cut at its first line break, but here the id is a
 * fixed input rather than a settable output.
 */
using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class ModifyScheduleData : ActionData
	{
		public ModifyScheduleData(int scheduleId, string state, Timestamp start, Timestamp end, string description) :
			base(ActionData.ActionType.ModifySchedule)
		{
			ScheduleId = scheduleId;
			State = state;
			Start = start;
			End = end;
			Description = TrimNewLine(description);
		}

		public int ScheduleId
		{
			get;
			private set;
		}

		public string State
		{
			get;
			private set;
		}

		public Timestamp Start
		{
			get;
			private set;
		}

		public Timestamp End
		{
			get;
			private set;
		}

		public string Description
		{
			get;
			private set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
 
			sb.Append(", ScheduleId:");
			sb.Append(ScheduleId);

			sb.Append(", State:");
			sb.Append(State);

			sb.Append(", Start:");
			// Start and End print through Timestamp's own ToString, whereas GetScheduleData casts
			// them to DateTime before printing.
			sb.Append(Start.ToString());

			sb.Append(", End:");
			sb.Append(End.ToString());

			sb.Append(", Description:");
			sb.Append(Description);

			return sb.ToString();
		}
	}
}
