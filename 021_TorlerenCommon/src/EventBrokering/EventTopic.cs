/*
 * Keeps, under one lock, the publications and subscriptions registered for a single named topic,
 * and delivers an event to every live subscription. Registrations are keyed by the pair of
 * instance and metadata, and duplicate adds are ignored. Entries whose Instance reads as null are
 * pruned lazily, each time a count, IsEmpty or InvokeHandlers is used. Removing or disposing the
 * topic disposes publications, but subscriptions are only dropped from the list.
 */
using System;
using System.Collections.Generic;

namespace Torleren.Common.EventBrokering
{
    internal class EventTopic : IDisposable
    {
        bool disposed;
        /// <summary>
        /// Guards both lists; every member that reads or changes them takes it, except Dispose.
        /// </summary>
        readonly object syncLock = new object();
        readonly List<Publication> publications = new List<Publication>();
        readonly List<Subscription> subscriptions = new List<Subscription>();

        /// <summary>
        /// A null or empty topic name is rejected here, so Topic is never empty afterwards.
        /// </summary>
        internal EventTopic(string topic)
        {
            ArgumentCheck.IsNotNullOrEmpty(topic, "topic");
            Topic = topic;
        }

        internal string Topic { get; private set; }

        /// <summary>
        /// Prunes dead entries before counting, so a topic whose registered instances have all gone
        /// reads as empty.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                lock (syncLock)
                {
                    cleanDeadReferences();
                    return (publications.Count == 0) && (subscriptions.Count == 0);
                }
            }
        }

        internal int PublicationCount
        {
            get
            {
                lock (syncLock)
                {
                    cleanDeadReferences();
                    return publications.Count;
                }
            }
        }

        internal int SubscriptionCount
        {
            get
            {
                lock (syncLock)
                {
                    cleanDeadReferences();
                    return subscriptions.Count;
                }
            }
        }

        // These 'Add' methods ensure that there are never two 'identical' registrations
        // (where identical has the same object instance and the same metadata).
        internal void AddPublication(object instance, PublicationMetadata metadata)
        {
            lock (syncLock)
            {
                // ContainsPublication locks syncLock again through FindPublication; C# locks are
                // re-entrant, so the nested acquire on the same thread does not block.
                if (ContainsPublication(instance, metadata))
                {
                    return;
                }

                // The publication receives this topic as well as the instance and its metadata.
                Publication publication = new Publication(this, instance, metadata);
                publications.Add(publication);
            }
        }

        internal void AddSubscription(object instance, SubscriptionMetadata metadata)
        {
            lock (syncLock)
            {
                if (ContainsSubscription(instance, metadata))
                {
                    return;
                }

                Subscription subscription = new Subscription(instance, metadata);
                subscriptions.Add(subscription);
            }
        }

        internal void RemovePublication(object instance, PublicationMetadata metadata)
        {
            lock (syncLock)
            {
                Publication publication = FindPublication(instance, metadata);

                if (publication == null)
                {
                    return;
                }

                // The publication is disposed before it leaves the list, whereas
                // RemoveSubscription drops its entry without disposing it.
                publication.Dispose();
                publications.Remove(publication);
            }
        }

        internal void RemoveSubscription(object instance, SubscriptionMetadata metadata)
        {
            lock (syncLock)
            {
                Subscription subscription = FindSubscription(instance, metadata);

                if (subscription != null)
                {
                    subscriptions.Remove(subscription);
                }
            }
        }

        internal bool ContainsPublication(object instance, PublicationMetadata metadata)
        {
            return FindPublication(instance, metadata) != null;
        }

        internal bool ContainsSubscription(object instance, SubscriptionMetadata metadata)
        {
            return FindSubscription(instance, metadata) != null;
        }

        /// <summary>
        /// Instance is compared with == on object, so it matches only that exact instance; returns
        /// the first match or null.
        /// </summary>
        internal Publication FindPublication(object instance, PublicationMetadata metadata)
        {
            lock (syncLock)
            {
                return publications.Find(
                    delegate(Publication publication)
                    {
                        return (publication.Instance == instance) &&
                               (publication.Metadata == metadata);
                    });
            }
        }

        internal Subscription FindSubscription(object instance, SubscriptionMetadata metadata)
        {
            lock (syncLock)
            {
                return subscriptions.Find(
                    delegate(Subscription subscription)
                    {
                        return (subscription.Instance == instance) &&
                               (subscription.Metadata == metadata);
                    });
            }
        }

        /// <summary>
        /// Runs every subscription's handler on the caller's thread while holding syncLock, so the
        /// handlers for one topic never run concurrently.
        /// </summary>
        internal virtual void InvokeHandlers(object sender, EventArgs e)
        {
            lock (syncLock)
            {
                cleanDeadReferences();

                // Iterates a snapshot, so a handler that adds or removes subscriptions on this
                // thread (the lock is re-entrant) does not break the enumeration.
                foreach (Subscription subscription in subscriptions.ToArray())
                {
                    try
                    {
                        subscription.InvokeHandler(sender, e);
                    }
                    catch (Exception ex)
                    {
                        // A throwing handler is written to diagnostics, and the remaining
                        // subscriptions are still invoked.
                        Diagnostics.Write(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Expects syncLock to be held by the caller, since it edits both lists in place.
        /// </summary>
        void cleanDeadReferences()
        {
            // Removing subscriptions where the object reference is dead.
            for (int i = 0; i < subscriptions.Count; i++)
            {
                Subscription subscription = subscriptions[i];

                if (subscription.Instance == null)
                {
                    subscriptions.Remove(subscription);
                    // Steps back so the element that shifted into slot i is checked next; for
                    // example, with [dead, live], i=0 removes dead, i becomes -1, then 0, and live
                    // is examined.
                    i--;
                }
            }

            // Removing publications where the object reference is dead.
            for (int i = 0; i < publications.Count; i++)
            {
                Publication publication = publications[i];

                if (publication.Instance == null)
                {
                    publications.Remove(publication);
                    i--;
                }
            }
        }

        /// <summary>
        /// A second call throws ObjectDisposedException instead of returning quietly.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            disposed = true;

            GC.SuppressFinalize(this);

            // Only publications are disposed here; the subscription list is left as it is.
            foreach (var publication in publications)
            {
                publication.Dispose();
            }
        }
    }
}
