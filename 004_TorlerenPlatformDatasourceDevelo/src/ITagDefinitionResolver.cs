using System;

using Torleren.Platform.PSI;
using Torleren.Platform.PluginFramework;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// Provides a datasource implementation with the means to obtain a <see cref="Tag"/> definition.
    /// </summary>
    /// <remarks>
    /// The datasource should not construct a new <see cref="Tag"/> if it does not exist, but rather
    /// arrange for datsource to raise an event only if the <see cref="Tag"/> is deleted or 
    /// modified.
    /// </remarks>
    public interface ITagDefinitionResolver : IService
    {
        /// <summary>
        /// Returns a definition for the Tag requested based on the default datasource.
        /// </summary>
        /// <param name="reference">Tag reference to resolve</param>
        /// <returns>A <see cref="TagDefinition"/> that describes information about the requested Tag</returns>
        /// <remarks>Raises an <see cref="OnTagDefinitionDeletion"/> or and <see cref="OnTagDefinitionChange"/> event if the Tag changes after resolution</remarks>
        TagDefinition GetTagDefinition(TagReference reference);

        /// <summary>
        /// Returns a definition for the Tag requested.
        /// </summary>
        /// <param name="reference">Tag reference to resolve</param>
        /// <param name="datasource">Datasource the Tag belongs to</param>
        /// <returns>A <see cref="TagDefinition"/> that describes information about the requested Tag</returns>
        /// <remarks>Raises an <see cref="OnTagDefinitionDeletion"/> or and <see cref="OnTagDefinitionChange"/> event if the Tag changes after resolution</remarks>
        TagDefinition GetTagDefinition(TagReference reference, string datasource);

        /// <summary>
        /// Raises an event on any subscribers when the <see cref="Tag"/> definition changes.
        /// </summary>
        event EventHandler<TagEventArgs> OnTagDefinitionChange;

        /// <summary>
        /// Raises an event on any subscribers when the <see cref="Tag"/> definition is deleted.
        /// </summary>
        event EventHandler<TagEventArgs> OnTagDefinitionDeletion;
    } 
}
