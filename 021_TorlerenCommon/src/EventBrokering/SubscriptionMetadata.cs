/*
 * Immutable record of one event subscription: the subscriber type, its handler method, the thread
 * option and the topic, each checked when constructed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torleren.Common.EventBrokering
{
    internal class SubscriptionMetadata
    {
        internal SubscriptionMetadata(Type type, MethodInfo methodInfo, ThreadOption threadOption, string topic)
        {
            ArgumentCheck.IsNotNull(type, "type");
            ArgumentCheck.IsNotNull(methodInfo, "methodInfo");
            ArgumentCheck.IsNotNull(threadOption, "threadOption");
            // The topic must be non-empty, not merely non-null.
            ArgumentCheck.IsNotNullOrEmpty(topic, "topic");

            Type = type;
            MethodInfo = methodInfo;
            ThreadOption = threadOption;
            Topic = topic;
        }

        /// <summary>
        /// Private setters fix every value once the constructor has run.
        /// </summary>
        internal Type Type { get; private set; }

        internal MethodInfo MethodInfo { get; private set; }

        internal ThreadOption ThreadOption { get; private set; }

        internal string Topic { get; private set; }
    }
}
