using System;
using System.Net.Sockets;
using Torleren.Platform.Tasks;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.Client.Interfaces
{
    /// <summary>
    /// Client entry point for getting clients, resolving tag names to references and receiving I/O
    /// server state notifications.
    /// </summary>
    public interface IClientProxy
    {
        /// <summary>
        /// Returns an unbound instance of an IClient that can be attached to the service at a later time
        /// </summary>
        /// <returns>An IClient implementation instance</returns>
        IClient GetClient();

        /// <summary>
        /// Creates an opaque cluster tag reference from a fully qualified dot separated tag name.
        /// </summary>
        /// <param name="tagName">The name of the tag describing its location in the control system. Array indexes are supplied in square brackets, if required.
        /// </param>
        /// <returns>The opaque tag. This tag reference can be used to read and write values to the tag.</returns>
        Task<TagReference> CreateTagReferenceFromTagName(string tagName);

        /// <summary>
        /// Raised with the I/O server's name when it connects, disconnects or reloads.
        /// </summary>
        event ClientIOStateChangedHandler IOStateChanged;
    }
}
