using System;

namespace Torleren.Common
{
    /// <summary>
    /// Represents a version information provider.
    /// </summary>
    public class VersionInformationProvider : IVersionInformationProvider
    {
        /// <summary>
        /// Gets the name of the component.
        /// </summary>
        /// <value>The name of the component.</value>
        public string Name
        {
            get { return "Vellelia Platform"; }
        }

        /// <summary>
        /// Gets the version of the component.
        /// </summary>
        /// <value>The version of the component.</value>
        public Version Version
        {
            // Reads the assembly of the runtime type, so a subclass in another assembly reports
            // that assembly's version.
            get { return GetType().Assembly.GetName().Version; }
        }
    }
}
