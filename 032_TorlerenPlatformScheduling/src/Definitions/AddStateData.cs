/*
 * Request to add a state to a named resource, bundling the state name, preceding state name,
 * description, delay, entry and continuous commands, frequency, priority and DR mode. Every value
 * is stored as passed, with no trimming or range checks, and none can change after construction.
 * ToString lists each field in turn after the base action and result text.
 */
using Torleren.Platform.Scheduling.Interfaces;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class AddStateData : ActionData
	{
		public AddStateData(string resource,
			string stateName, 
			string preState, 
			string description, 
			int delay, 
			IScheduleCommand entryCommand, 
			IScheduleCommand continuousCommand,
			int frequency,
			int priority,
			int drmode) :
			base(ActionData.ActionType.AddState)
		{
			EntryCommand = entryCommand;
			ContinuousCommand = continuousCommand;
			Resource = resource;
			StateName = stateName;
			PreState = preState;
			Description = description;
			Delay = delay;
			Frequency = frequency;
			Priority = priority;
			DRMode = drmode;
		}
		
		public string Resource
		{
			get;
			private set;
		}

		public string StateName
		{
			get;
			private set;
		}

		public string PreState
		{
			get;
			private set;
		}

		public string Description
		{
			get;
			private set;
		}

		public int Delay
		{
			get;
			private set;
		}

		public IScheduleCommand EntryCommand
		{
			get;
			private set;
		}

		public IScheduleCommand ContinuousCommand
		{
			get;
			private set;
		}

		public int Frequency
		{
			get;
			private set;
		}

		public int Priority
		{
			get;
			private set;
		}

		public int DRMode
		{
			get;
			private set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

			sb.Append(", Equipment:");
			sb.Append(Resource);

			sb.Append(", StateName:");
			sb.Append(StateName);

			sb.Append(", PreState:");
			sb.Append(PreState);

			sb.Append(", Description:");
			sb.Append(Description);

			sb.Append(", Delay:");
			sb.Append(Delay);

			sb.Append(", EntryCommand:");
			// StringBuilder.Append(object) writes each command through its own ToString, and
			// writes nothing when a command is null, so an absent entry or continuous command
			// shows as an empty value.
			sb.Append(EntryCommand);

			sb.Append(", ContinuousCommand:");
			sb.Append(ContinuousCommand);

			sb.Append(", Frequency:");
			sb.Append(Frequency);

			sb.Append(", Priority:");
			sb.Append(Priority);

			sb.Append(", DRMode:");
			sb.Append(DRMode);

			return sb.ToString();
		}
	}
}
