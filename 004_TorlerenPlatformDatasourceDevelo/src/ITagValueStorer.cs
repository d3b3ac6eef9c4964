using Torleren.Platform.PSI;
using Torleren.Platform.PluginFramework;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// Provides a reference tag value storer implemation
    /// </summary>
    public interface ITagValueStorer : IService
    {
        /// <summary>
        /// Returns the tag's value from storage
        /// </summary>
        /// <param name="definition">Definition of the Tag to read</param>
        /// <param name="datasource">Datasource the Tag belongs to</param>
        /// <returns>The tag's value from storage</returns>
        TagValue Read(TagDefinition definition, string datasource);

        /// <summary>
        /// Write the value to the storer
        /// </summary>
        /// <param name="definition">Definition of the Tag to write</param>
        /// <param name="datasource">Datasource the Tag belongs to</param>
        /// <param name="value">Tag value to write to storage</param>
        /// <returns>True if the write succeeded</returns>
        bool Write(TagDefinition definition, string datasource, TagValue value);

    }
}
