using System;

namespace Torleren.Common.EventBrokering
{
    /// <summary>
    /// Represents an publication to a specific topic.
    /// </summary>
    /// <remarks>
    /// There can be multiple instances of the same <see cref="PublicationAttribute"/>
    /// applied to the same member.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Event, AllowMultiple = true)]
    public sealed class PublicationAttribute : Attribute
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="PublicationAttribute"/> class.
        /// </summary>
        /// <param name="topic">The name of the publication topic.</param>
        public PublicationAttribute(string topic)
        {
            // Stored as given with no check, so a null or empty topic is accepted here.
            Topic = topic;
        }

        /// <summary>
        /// Gets the publication topic name.
        /// </summary>
        /// <value>The publication topic name.</value>
        public string Topic { get; private set; }
    }
}
