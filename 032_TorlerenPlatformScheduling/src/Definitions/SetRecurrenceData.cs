/*
 * Recurrence settings for one schedule entry, all held in public settable properties that are
 * filled in after the parameterless constructor. Any int left unset stays 0, and
 * SpecialDaysCategories stays null. ToString lists every property in declaration order, printing
 * RecursUntil as its raw long value rather than as a formatted time.
 */
using System;

using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class SetRecurrenceData : ActionData
	{
		public SetRecurrenceData() : base(ActionData.ActionType.SetRecurrence)
		{
		}

		public int ScheduleId
		{
			get;
			set;
		}

		public int RecurrenceFrequency
		{
			get;
			set;
		}

		public int Interval
		{
			get;
			set;
		}

		public int DayOfWeek
		{
			get;
			set;
		}

		public int DayOfWeekMask
		{
			get;
			set;
		}

		public int MaxRecurrences
		{
			get;
			set;
		}

		public Timestamp RecursUntil
		{
			get;
			set;
		}

		public int DayOrdinal
		{
			get;
			set;
		}

		public int DayOfMonth
		{
			get;
			set;
		}

		public int MonthOfYear
		{
			get;
			set;
		}

		public int SpecialDaysIncluded
		{
			get;
			set;
		}

		/// <summary>
		/// SpecialDaysCategories is a single string that ToString prints unchanged, and prints as
		/// nothing when it is null.
		/// </summary>
		public string SpecialDaysCategories
		{
			get;
			set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

			sb.Append(", ScheduleId:");
			sb.Append(ScheduleId);

			sb.Append(", RecurrenceFrequency:");
			sb.Append(RecurrenceFrequency);

			sb.Append(", Interval:");
			sb.Append(Interval);

			sb.Append(", DayOfWeek:");
			sb.Append(DayOfWeek);

			sb.Append(", DayOfWeekMask:");
			sb.Append(DayOfWeekMask);

			sb.Append(", MaxRecurrences:");
			sb.Append(MaxRecurrences);

			sb.Append(", RecursUntil:");
			sb.Append((long)RecursUntil);

			sb.Append(", DayOrdinal:");
			sb.Append(DayOrdinal);

			sb.Append(", DayOfMonth:");
			sb.Append(DayOfMonth);

			sb.Append(", MonthOfYear:");
			sb.Append(MonthOfYear);

			sb.Append(", SpecialDaysIncluded:");
			sb.Append(SpecialDaysIncluded);

			sb.Append(", SpecialDaysCategories:");
			sb.Append(SpecialDaysCategories);
			return sb.ToString();
		}
	}
}
