using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// The interface that provides Tag listing services for a datasource
    /// </summary>
    public interface ITagBrowser : IService
    {
        /// <summary>
        ///     Save a list of tag names to an XML file
        /// </summary>
        /// <param name="fileName">
        ///     The name of the file to save
        /// </param>
        /// <param name="tagNames">
        ///     An array of tag names to save to the file
        /// </param>
        /// <returns>
        ///     Returns if the operation was actually performed.
        /// </returns>
        bool SaveTagNamesToXml(string fileName, string[] tagNames);

        /// <summary>
        ///     Load a list of tag names from an XML file
        /// </summary>
        /// <param name="fileName">
        ///     The name of the file to load
        /// </param>
        /// <param name="tagNames">
        ///     Returns an array of tag names loaded from the file
        /// </param>
        /// <param name="pattern">
        ///     A filter to apply to the tag names loaded from the file
        /// </param>
        /// <returns>
        ///     Returns if the operation was actually performed.
        /// </returns>
        bool LoadTagNamesFromFile(string fileName, out string[] tagNames, string pattern);


        /// <summary>
        /// Retrieve a references from the datasource.
        /// </summary>
        /// <param name="pattern">The match pattern used to filter the output</param>
        TagReference[] GetReferences(string pattern);
    } 
}  
