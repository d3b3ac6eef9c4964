using Torleren.Common.ConfigurationFileManagement;

namespace Torleren.Common
{
    /// <summary>
    /// Provides the configured optimization scheme for the Vellelia Server.
    /// </summary>
    public static class Optimization
    {
        /// <summary>
        /// The scheme is read once per process from the application configuration. Later edits to
        /// the file are not seen until the process restarts.
        /// </summary>
        static Optimization()
        {
            ApplicationConfig applicationConfig = new ApplicationConfig();

            optimizationScheme = applicationConfig.AppSettings.OptimizationScheme;
        }

        /// <summary>
        /// Gets the configured optimization scheme.
        /// </summary>
        /// <value>The optimization scheme.</value>
        public static OptimizationScheme OptimizationScheme
        {
            get { return optimizationScheme; }
        }

        private static readonly OptimizationScheme optimizationScheme;
    }
}
