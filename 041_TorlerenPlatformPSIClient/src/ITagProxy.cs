/*
 * Declares a client-side proxy for a remote tag that extends ITag with a property map, a remote
 * status and a StatusChanged event passing the proxy itself; reads return tasks.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Tasks;
using Torleren.Platform.PSI.Interfaces;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Delegate invoked when the status of a tag proxy changes
    /// </summary>
    /// <param name="tag">The tag whose status changed</param>
    public delegate void StatusChangedEventHandler(ITagProxy tag);

    public interface ITagProxy : ITag
    {
        event StatusChangedEventHandler StatusChanged;

        IDictionary<PropertyId, TagProperty> Properties { get; }

        RemoteTagStatus Status { get; }

        bool MustCount { get; }

        /// <summary>
        /// TagWrite reports a write status twice, once through the out parameter and once through
        /// the returned task, which also carries a list of attributes.
        /// </summary>
        Task<TagWriteStatus, IList<PSIAttribute>> TagWrite(string elementName, IPSIValue value, int[] indices, IList<PSIAttribute> attributes, out TagWriteStatus tagWriteStatus);

        Task<IList<TagProperty>, Quality> TagReadProperty(IList<PropertyId> propertyIds);

        Task<TagValue> TagRead(string elementName, IList<PSIAttribute> attributes);
    }
}
