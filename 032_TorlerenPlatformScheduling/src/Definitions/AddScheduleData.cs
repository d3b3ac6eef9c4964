/*
 * Request to add a schedule entry for a named resource and state between a start and an end
 * timestamp. Of the text inputs only the description is cut at its first line break, so
 * "On\nlater" is stored as "On".
 */
using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class AddScheduleData : ActionData
	{
		public AddScheduleData(string resource, string state, Timestamp start, Timestamp end, string description) :
			base(ActionData.ActionType.AddSchedule)
		{
			Resource = resource;
			State = state;
			Start = start;
			End = end;
			Description = TrimNewLine(description);
			// ScheduleId is the one settable property and starts at -1, which ToString prints
			// until a real id is assigned.
			ScheduleId = -1;
		}

		public string Resource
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
				
		public int ScheduleId
		{
			get;
			set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
 
			sb.Append(", Equipment:");
			sb.Append(Resource);

			sb.Append(", State:");
			sb.Append(State);

			sb.Append(", Start:");
			sb.Append(Start.ToString());

			sb.Append(", End:");
			sb.Append(End.ToString());

			sb.Append(", Description:");
			sb.Append(Description);

			sb.Append(", ScheduleId:");
			sb.Append(ScheduleId.ToString());

			return sb.ToString();
		}
	}
}
