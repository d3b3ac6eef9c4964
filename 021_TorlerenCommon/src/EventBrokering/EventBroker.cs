using System;
using System.Collections.Generic;

namespace Torleren.Common.EventBrokering
{
    /// <summary>
    /// Implements a broker for creating event publishing and subscriptions.
    /// </summary>
    public class EventBroker : IEventBroker
    {
        /// <summary>
        /// Every read and change of the topic list happens under this lock, except in Dispose,
        /// which walks the list without taking it.
        /// </summary>
        private readonly object syncLock = new object();
        private readonly List<EventTopic> eventTopics = new List<EventTopic>();
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventBroker"/> class.
        /// </summary>
        public EventBroker()
            : this(Guid.NewGuid().ToString())
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="EventBroker"/> class, given the specified 
        /// <paramref name="name"/>.
        /// </summary>
        /// <param name="name">Name to identify the event broker.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="name"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentEmptyStringException">
        /// <paramref name="name"/> is <see cref="String.Empty"/>.
        /// </exception>
        public EventBroker(string name)
        {
            ArgumentCheck.IsNotNullOrEmpty(name, "name");
            Name = name;
        }


        /// <summary>
        /// Name to identify the event broker.
        /// </summary>
        public string Name { get; private set; }


        /// <summary>
        /// Registers all publications and subscriptions in the specified <paramref name="instance"/>
        /// with the broker.
        /// </summary>
        /// <remarks>
        /// Registering an instance multiple times has no additional effect.
        /// </remarks>
        /// <param name="instance">Target instance that will be registered with the broker.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="instance"/> is <see langword="null"/>.
        /// </exception>
        public virtual void Register(object instance)
        {
            ArgumentCheck.IsNotNull(instance, "instance");

            // Publications go in before subscriptions, then topics left empty are dropped, all
            // under one lock so no caller sees a half-registered instance.
            lock (syncLock)
            {
                registerEvents(instance);
                registerHandlers(instance);
                cleanEventTopics();
            }
        }


        /// <summary>
        /// Unregisters a target instance from the broker.
        /// </summary>
        /// <param name="instance">The instance to unregister.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="instance"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="instance"/> is not registered with the broker.
        /// </exception>
        public virtual void Unregister(object instance)
        {
            ArgumentCheck.IsNotNull(instance, "instance");

            // Unregistering an instance that was never registered finds nothing to remove at each
            // step and returns without error; it does not throw the ArgumentException the
            // documentation lists.
            lock (syncLock)
            {
                unregisterEvents(instance);
                unregisterHandlers(instance);
                cleanEventTopics();
            }
        }


        private void registerHandlers(object instance)
        {
            // Subscription metadata is looked up by runtime type, so every instance of a class
            // registers the same set of handlers.
            List<SubscriptionMetadata> subscriptionsMetadata = MetadataCache.GetSubscriptionMetadata(instance.GetType());
            foreach (SubscriptionMetadata subscriptionMetadata in subscriptionsMetadata)
            {
                EventTopic topic = getEventTopic(subscriptionMetadata.Topic);
                // Checking before adding is what makes a second Register of the same instance have
                // no further effect.
                if (!topic.ContainsSubscription(instance, subscriptionMetadata))
                {
                    topic.AddSubscription(instance, subscriptionMetadata);
                }
            }
        }


        private void registerEvents(object instance)
        {
            List<PublicationMetadata> publicationsMetadata = MetadataCache.GetPublicationMetadata(instance.GetType());
            foreach (PublicationMetadata publicationMetadata in publicationsMetadata)
            {
                EventTopic topic = getEventTopic(publicationMetadata.Topic);
                if (!topic.ContainsPublication(instance, publicationMetadata))
                {
                    topic.AddPublication(instance, publicationMetadata);
                }
            }
        }


        private void unregisterHandlers(object instance)
        {
            List<SubscriptionMetadata> subscriptionsMetadata = MetadataCache.GetSubscriptionMetadata(instance.GetType());
            foreach (SubscriptionMetadata subscriptionMetadata in subscriptionsMetadata)
            {
                // This lookup may create a topic just so it can be checked; cleanEventTopics
                // removes it again once it turns out empty.
                EventTopic topic = getEventTopic(subscriptionMetadata.Topic);
                if (topic.ContainsSubscription(instance, subscriptionMetadata))
                {
                    topic.RemoveSubscription(instance, subscriptionMetadata);
                }
            }
        }


        private void unregisterEvents(object instance)
        {
            List<PublicationMetadata> publicationsMetadata = MetadataCache.GetPublicationMetadata(instance.GetType());
            foreach (PublicationMetadata publicationMetadata in publicationsMetadata)
            {
                EventTopic topic = getEventTopic(publicationMetadata.Topic);
                if (topic.ContainsPublication(instance, publicationMetadata))
                {
                    topic.RemovePublication(instance, publicationMetadata);
                }
            }
        }


        private EventTopic getEventTopic(string topic)
        {
            // Topic names match case-insensitively under the invariant culture, so "Alarm" and
            // "ALARM" share one topic.
            EventTopic eventTopic = eventTopics.Find(match => match.Topic.Equals(topic, StringComparison.InvariantCultureIgnoreCase));

            // An unknown name creates and stores a new topic at once, which is why callers must
            // run cleanEventTopics afterwards.
            if (eventTopic == null)
            {
                eventTopic = new EventTopic(topic);
                eventTopics.Add(eventTopic);
            }
            return eventTopic;
        }


        private void cleanEventTopics()
        {
            // The loop runs backwards so removing an item does not shift the indexes still to be
            // visited.
            for (int i = eventTopics.Count - 1; i >= 0; i--)
            {
                EventTopic eventTopic = eventTopics[i];
                if (eventTopic.IsEmpty)
                {
                    eventTopics.Remove(eventTopic);
                }
            }
        }


        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Object has been disposed.
        /// </exception>
        public void Dispose()
        {
            // A second Dispose throws instead of doing nothing.
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            disposed = true;
            GC.SuppressFinalize(this);
            // Topics are disposed but stay in the list.
            foreach (EventTopic eventTopic in eventTopics)
            {
                eventTopic.Dispose();
            }
        }

        #endregion

    }
}
