using System;
using System.ComponentModel;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>How a field's value is calculated.</summary>
	public enum FieldCalculationType
	{
		None,
		Accumulator,
		RunningHours
	}

	/// <summary>How a string field's text is stored.</summary>
	public enum StringType
	{
		String,
		Html,
		NotString
	}

	/// <summary>The table a value is stored in.</summary>
	public enum TableType
	{
		Sample,
		Field,
		ConversionFactor,
		NormalData,
		DowntimeData,
		Equipment,
		Event,

		/// <summary>The field table under its other name.</summary>
		Data = Field,

		/// <summary>A planning record's own values, kept in its sample row.</summary>
		PlanningItem = Sample,

		/// <summary>A planning record's other values, kept as fields.</summary>
		PlanningPeriod = Field
	}

	/// <summary>What a field's capture does with its value.</summary>
	public enum ActionType
	{
		Set,
		CalculateFieldValue
	}

	/// <summary>How a property is shown to a user.</summary>
	public enum PropertyVisibility
	{
		Visible,
		Normal = Visible,
		ReadOnly,
		Hidden
	}

	/// <summary>Which value of a field a descriptor describes.</summary>
	public enum ValueType
	{
		Value,
		PlannedValue,
		ActualValue
	}

	/// <summary>What a query includes.</summary>
	[Flags]
	public enum QueryFlags
	{
		None = 0,
		IncludeDeletedSets = 1,
		IncludeLastChangedDateTime = 2,
		NoData = 4
	}

	/// <summary>
	/// Names the calculation types that a property offers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class FieldCalculationTypeEntryAttribute : Attribute
	{
		public FieldCalculationTypeEntryAttribute(params FieldCalculationType[] entries)
		{
			Entries = entries;
		}

		public FieldCalculationType[] Entries { get; private set; }
	}

	/// <summary>
	/// Converts calculation types; the standard values are None and the entries of the
	/// property's <see cref="FieldCalculationTypeEntryAttribute"/>.
	/// </summary>
	public class FieldCalculationTypeConverter : EnumConverter
	{
		public FieldCalculationTypeConverter() : base(typeof(FieldCalculationType)) { }

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			FieldCalculationTypeEntryAttribute entries = context == null || context.PropertyDescriptor == null ? null
				: (FieldCalculationTypeEntryAttribute)context.PropertyDescriptor.Attributes[typeof(FieldCalculationTypeEntryAttribute)];
			if (entries == null)
			{
				return base.GetStandardValues(context);
			}
			FieldCalculationType[] values = new FieldCalculationType[entries.Entries.Length + 1];
			entries.Entries.CopyTo(values, 1);
			return new StandardValuesCollection(values);
		}
	}
}
