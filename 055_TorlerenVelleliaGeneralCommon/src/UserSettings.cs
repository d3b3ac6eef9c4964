namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// Process-wide settings.
	/// </summary>
	public static class UserSettings
	{
		/// <summary>
		/// Gets or sets whether the process runs unit tests; items then define their standard
		/// fields locally instead of linking them to the standard configuration item.
		/// </summary>
		public static bool UnitTesting { get; set; }
	}
}
