/*
 * Request to read schedule entries of one entry type between a start and an end time, optionally
 * limited to one resource and optionally skipping deleted entries; the matching entries go into
 * the settable ScheduleEntries list.
 */
using System;
using System.Collections.Generic;

using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Interfaces;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class GetScheduleData : ActionData
	{
		public GetScheduleData(
				ScheduleEntryType type, 
				bool ignoreDeleted, 
				string resourceName,
				Timestamp start,
				Timestamp end) :
			base(ActionData.ActionType.GetSchedule)
		{
			Type = type;
			IgnoreDeleted = ignoreDeleted;
			// A null resource name is stored as an empty string, so ResourceName is never null
			// after construction.
			if(resourceName != null)
			{
				ResourceName = resourceName;
			}
			else
			{
				ResourceName = "";
			}
			Start = start;
			End = end;
		}

		public ScheduleEntryType Type
		{
			get;
			private set;
		}

		public bool IgnoreDeleted
		{
			get;
			private set;
		}

		public string ResourceName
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

		public List<IFields> ScheduleEntries
		{
			get;
			set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

			sb.Append(", Type:");
			sb.Append(Enum.GetName(typeof(ScheduleEntryType), Type));

			sb.Append(", IgnoreDeleted:");
			sb.Append(IgnoreDeleted.ToString());
				
			sb.Append(", EquipmentName:");
			sb.Append(ResourceName);

			// Start and End are cast to DateTime for printing; ScheduleEntries must be set before
			// ToString runs, because its Count is read further down.
			System.DateTime date = (System.DateTime)Start;

			sb.Append(", Start:");
			sb.Append(date.ToString());

			date = (System.DateTime)End;
			sb.Append(", End:");
			sb.Append(date.ToString());

			sb.Append(", Count:");
			sb.Append(ScheduleEntries.Count);

			return sb.ToString();
		}
	}
}
