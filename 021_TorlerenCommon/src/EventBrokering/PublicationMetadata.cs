/*
 * Holds one publication's type, event and topic string; the internal constructor rejects a null
 * type or event and a null or empty topic, and each value is then fixed for the object's life.
 */
using System;
using System.Reflection;

namespace Torleren.Common.EventBrokering
{
    class PublicationMetadata
    {
        internal PublicationMetadata(Type type, EventInfo eventInfo, string topic)
        {
            ArgumentCheck.IsNotNull(type, "type");
            ArgumentCheck.IsNotNull(eventInfo, "eventInfo");
            ArgumentCheck.IsNotNullOrEmpty(topic, "topic");
            this.Type = type;
            this.EventInfo = eventInfo;
            this.Topic = topic;
        }

        internal Type Type { get; private set; }

        internal EventInfo EventInfo { get; private set; }

        internal string Topic { get; private set; }
    }
}
