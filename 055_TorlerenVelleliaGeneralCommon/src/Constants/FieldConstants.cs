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
