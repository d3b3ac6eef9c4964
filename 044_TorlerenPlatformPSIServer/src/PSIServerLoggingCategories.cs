namespace Torleren.Platform.PSI.Server
{
    using Torleren.Platform.Logging;

    /// <summary>
    /// This class encapsulates all the categories that this assembly logs messages for.
    /// </summary>
    public class PSIServerLoggingCategories
    {
        /// <summary>
        /// Logging category for this namespace.
        /// </summary>
        public const string PSIServer = "PSIServer";

        /// <summary>
        /// Logging category for this namespace.
        /// </summary>
        public const string DataSource = "DataSource";
    }
}
