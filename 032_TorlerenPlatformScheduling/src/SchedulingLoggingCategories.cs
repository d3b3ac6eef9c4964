namespace Torleren.Platform.Scheduling
{
	/// <summary>
	/// Defines categories of logging for the scheduling system.
	/// </summary>
	public class SchedulingLoggingCategories
	{
		/// <summary>
		/// Defines the log file name.
		/// </summary>
		public const string Scheduling = "Scheduling";
	}
}
