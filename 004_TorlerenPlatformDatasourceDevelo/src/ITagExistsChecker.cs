using Torleren.Platform.PSI;
using Torleren.Platform.PluginFramework;


namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// Provides a external service the means to determine if a <see cref="Tag"/> exists in the devlopment kit datasource
    /// </summary>
    public interface ITagExistsChecker : IService
    {
        /// <summary>
        /// Returns true if the tag exists
        /// </summary>
        /// <param name="reference">Tag reference to resolve</param>
        /// <returns>True if the tag exists, false otherwise</returns>
        bool TagExists(TagReference reference);

        /// <summary>
        /// Returns true if the tag exists
        /// </summary>
        /// <param name="reference">Tag reference to resolve</param>
        /// <param name="datasource">Datasource the Tag belongs to</param>
        /// <returns>True if the tag exists, false otherwise</returns>
        bool TagExists(TagReference reference, string datasource);
    }
}
