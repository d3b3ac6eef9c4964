namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Class to specialize the list of logging categories for PSI clients.
    /// </summary>
    public class PSIClientLoggingCategories
    {
        /// <summary>
        /// Logging category used primarily by the PSI client.
        /// </summary>
        public const string PSIClient = "PSIClient";

        /// <summary>
        /// Logging category used primarily by the CSA to PSI conversion facade.
        /// </summary>
        public const string CSAToPSI = "CSAToPSI";
    }
}
