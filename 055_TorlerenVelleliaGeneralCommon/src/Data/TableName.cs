namespace Torleren.Vellelia.General.Common.Data
{
	/// <summary>
	/// Names of the tables of a module's data set.
	/// </summary>
	public static class TableName
	{
		public const string Sample = "Sample";
		public const string Field = "Field";
		public const string Data = "Data";
	}
}
