/*
 * Reflects over a type's members at most once and keeps the resulting lists in two dictionaries
 * guarded by one lock. Later calls for the same type return that same cached list, which callers
 * share and should not change. Each matching attribute instance yields one metadata entry, so a
 * member with two such attributes appears twice. A type with no marked members caches an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torleren.Common.EventBrokering
{
    /// <summary>
    /// Finds, once per type, the events marked with <see cref="PublicationAttribute"/> and the
    /// methods marked with <see cref="SubscriptionAttribute"/>.
    /// </summary>
    internal static class MetadataCache
    {
        /// <summary>
        /// Both public and non-public members are searched, but only instance ones: static methods
        /// and static events are never found.
        /// </summary>
        private const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly object syncLock = new object();
        private static readonly Dictionary<Type, List<SubscriptionMetadata>> subscriptions = new Dictionary<Type, List<SubscriptionMetadata>>();
        private static readonly Dictionary<Type, List<PublicationMetadata>> publications = new Dictionary<Type, List<PublicationMetadata>>();

        internal static List<SubscriptionMetadata> GetSubscriptionMetadata(Type type)
        {
            lock (syncLock)
            {
                List<SubscriptionMetadata> list;
                // The lookup, the reflection and the Add all happen inside the lock. Two threads
                // asking for a new type therefore cannot both add it, which matters because
                // Dictionary.Add throws on a duplicate key.
                if (!subscriptions.TryGetValue(type, out list))
                {
                    list = new List<SubscriptionMetadata>();
                    foreach (MethodInfo method in type.GetMethods(members))
                    {
                        // Passing true for inherit also picks up the attribute from a base
                        // declaration of an overridden method.
                        foreach (SubscriptionAttribute attribute in method.GetCustomAttributes(typeof(SubscriptionAttribute), true))
                        {
                            list.Add(new SubscriptionMetadata(type, method, attribute.ThreadOption, attribute.Topic));
                        }
                    }
                    subscriptions.Add(type, list);
                }
                return list;
            }
        }

        internal static List<PublicationMetadata> GetPublicationMetadata(Type type)
        {
            lock (syncLock)
            {
                List<PublicationMetadata> list;
                if (!publications.TryGetValue(type, out list))
                {
                    list = new List<PublicationMetadata>();
                    foreach (EventInfo eventInfo in type.GetEvents(members))
                    {
                        foreach (PublicationAttribute attribute in eventInfo.GetCustomAttributes(typeof(PublicationAttribute), true))
                        {
                            // The entry keeps the declaring type it was asked for, the event and
                            // the attribute's Topic.
                            list.Add(new PublicationMetadata(type, eventInfo, attribute.Topic));
                        }
                    }
                    publications.Add(type, list);
                }
                return list;
            }
        }
    }
}
