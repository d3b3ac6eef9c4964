using System;

namespace Torleren.Common
{
    /// <summary>
    /// Definition of an implementation providing product version and name information.
    /// </summary>
    public interface IVersionInformationProvider
    {
        /// <summary>
        /// Gets the name of the implementation.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the version of the implementation.
        /// </summary>
        Version Version { get; }
    }
}
