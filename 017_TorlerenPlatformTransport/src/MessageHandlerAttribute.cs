using System;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Attribute that has to be added to method implementing message handling.
    /// Attribute stores message type that this method handles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class MessageHandlerAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of <c>MessageHandlerAttribute</c> class with a specified <c>messageType</c>.
        /// </summary>
        /// <param name="messageType">Message type this method handles.</param>
        public MessageHandlerAttribute(Type messageType)
        {
            // AllowMultiple is true, so one method can carry several of these attributes and
            // handle several message types.
            Type = messageType;
        }

        /// <summary>
        /// Type of message that is handled.
        /// </summary>
        public Type Type { get; }
    }
}
