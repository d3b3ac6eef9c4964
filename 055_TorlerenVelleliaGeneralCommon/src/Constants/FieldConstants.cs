namespace Torleren.Vellelia.General.Common.Constants
{
	/// <summary>
	/// Names and settings of the standard fields.
	/// </summary>
	public static class FieldConstants
	{
		public static class Name
		{
			public const string Location = "Location";
			public const string SampleDateTime = "SampleDateTime";
			public const string Duration = "Duration";
			public const string Manual = "Manual";
			public const string CreatedBy = "CreatedBy";
			public const string Sketch = "Sketch";
			public const string Id = "Id";
			public const string State = "State";
			public const string LastModified = "LastModified";
		}

		/// <summary>Names of the standard columns as clients filter by them.</summary>
		public static class InvariantDisplayName
		{
			public const string Location = "Location";
			public const string State = "State";
			public const string Deleted = "Deleted";
		}

		/// <summary>Kinds of fields, in lower case.</summary>
		public static class FieldType
		{
			public const string Id = "id";
			public const string Other = "other";
			public const string Planned = "planned";
			public const string Actual = "actual";
		}

		/// <summary>Names of the values of a field.</summary>
		public static class SubFieldName
		{
			public const string Actual = "Actual";
		}

		/// <summary>How a field's values are summarised.</summary>
		public static class SummaryMethod
		{
			public const string Mean = "Mean";
			public const string Sum = "Sum";
			public const string Count = "Count";

			public static bool Match(string summaryMethod, string method)
			{
				return string.Equals(summaryMethod, method, System.StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>What a field is used for.</summary>
		public static class FieldUsageType
		{
			public const string State = "state";
			public const string Location = "location";
			public const string Product = "product";
		}

		public static class SummaryType
		{
			public const string None = "None";
			public const string Sum = "Sum";
			public const string Count = "Count";
		}

		public static class DisplayFormats
		{
			public const string DateTime = "G";
		}
	}
}
