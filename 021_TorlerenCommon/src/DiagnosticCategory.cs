namespace Torleren.Common
{
	/// <summary>
	/// Defines a number of diagnostic categories with which the Message.Category property can use.
	/// </summary>
	public class DiagnosticCategory
	{
        // NOTE: When adding new categories, remember to also add the categories to diagnostics.ini under the
        // Output group, i.e. 
        // 
        // [Output]
        // security=message
        // connectors=message
        // service=message
        //

        /// <summary>
        /// Security category.
        /// </summary>
        public static readonly string Security = "security";

        /// <summary>
        /// Connectors category.
        /// </summary>
        public static readonly string Connectors = "connectors";

        /// <summary>
        /// Service category.
        /// </summary>
        public static readonly string Service = "service";
	}
}
