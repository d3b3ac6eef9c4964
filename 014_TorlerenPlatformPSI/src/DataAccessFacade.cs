/*
 * Keeps the connector's shared tables behind one lock: tags by the reference a client asked for
 * and by the hash handed out for them, datasources by name, and subscriptions per session.
 * Handlers add a tag entry, attach the asking session to the tag's datasource and tag, then create
 * subscription entries against a tag hash. Creation refuses a hash the tag table lacks, so a tag
 * must be added before it can be subscribed. The same lock object is handed to each
 * DatasourceEntry this class makes, so datasource state changes and these tables never interleave.
 */
using System.Collections.Generic;
using Torleren.Platform.Collections;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// The state that all message handlers share: the tag table (by reference and by hash), the
    /// datasources whose status each session hears of, the sessions that hear of each tag's
    /// property changes, and each session's subscriptions.
    /// </summary>
    public class DataAccessFacade
    {
        /// <summary>
        /// Guards every table here, and is passed to each DatasourceEntry made in AttachSession.
        /// </summary>
        private readonly object _sync = new object();
        private readonly Dictionary<TagReference, TagEntry> _tagsByReference = new Dictionary<TagReference, TagEntry>();
        private readonly KeyNotFoundNullReturnDictionary<long, TagEntry> _tagsByHash = new KeyNotFoundNullReturnDictionary<long, TagEntry>();
        private readonly KeyNotFoundNullReturnDictionary<string, DatasourceEntry> _datasources = new KeyNotFoundNullReturnDictionary<string, DatasourceEntry>();
        private readonly TagSessionsHolder _tagSessions = new TagSessionsHolder();
        private readonly Dictionary<ISession, SubscriptionsForSession> _subscriptions = new Dictionary<ISession, SubscriptionsForSession>();

        public TagEntry GetTagEntryByTagHash(long tagHash)
        {
            lock (_sync)
                return _tagsByHash[tagHash];
        }

        public TagEntry GetTagEntryByTagReference(TagReference reference)
        {
            lock (_sync)
            {
                TagEntry entry;
                _tagsByReference.TryGetValue(reference, out entry);
                return entry;
            }
        }

        public void AddTagEntryToTagTable(TagReference reference, TagEntry entry)
        {
            lock (_sync)
            {
                // Both maps get the same entry under one lock, so a reader never finds it by
                // reference but not by hash; a reference added again replaces its earlier entry in
                // the reference table.
                _tagsByReference[reference] = entry;
                _tagsByHash[entry.TagHash] = entry;
            }
        }

        /// <summary>
        /// The session hears of the datasource's status changes and, given a tag entry, of that
        /// tag's property changes.
        /// </summary>
        public void AttachSession(IDatasource datasource, short priority, int datasourceHash, TagEntry tagEntry, ISession session)
        {
            lock (_sync)
            {
                // The first session for a datasource name creates its entry; the priority and hash
                // given by later calls for that name are not stored.
                DatasourceEntry datasourceEntry = _datasources[datasource.Name];
                if (datasourceEntry == null)
                {
                    datasourceEntry = new DatasourceEntry(_sync, datasource.Name, priority, datasourceHash, datasource);
                    _datasources[datasource.Name] = datasourceEntry;
                }
                datasourceEntry.AttachSession(session);
                _tagSessions.Update(tagEntry, session);
            }
        }

        public SubscriptionEntry GetExistingSubscriptionFor(long subscriptionHash, ISession session)
        {
            lock (_sync)
            {
                SubscriptionsForSession subscriptions;
                // Null when the session has never subscribed.
                return _subscriptions.TryGetValue(session, out subscriptions) ? subscriptions.GetSubscriptionEntryBySubscriptionHash(subscriptionHash) : null;
            }
        }

        /// <summary>
        /// Returns null when no tag has the hash.
        /// </summary>
        public SubscriptionEntry CreateSubscriptionEntry(long tagHash, long subscriptionHash, ISubscription subscription, ISession session)
        {
            lock (_sync)
            {
                if (_tagsByHash[tagHash] == null)
                    return null;

                SubscriptionsForSession subscriptions;
                // A session's subscription set is made on its first subscription.
                if (!_subscriptions.TryGetValue(session, out subscriptions))
                {
                    subscriptions = new SubscriptionsForSession();
                    _subscriptions.Add(session, subscriptions);
                }
                // Constructing the entry hooks it to the subscription's value changes, so
                // notifications can reach the session before this method returns.
                SubscriptionEntry entry = new SubscriptionEntry(subscriptionHash, subscription, session);
                subscriptions.AddSubscriptionEntry(entry);
                return entry;
            }
        }

        public void RemoveSubscription(SubscriptionEntry subscriptionEntry, ISession session)
        {
            lock (_sync)
            {
                SubscriptionsForSession subscriptions;
                // A session with no subscriptions makes this a no-op.
                if (_subscriptions.TryGetValue(session, out subscriptions))
                    subscriptions.RemoveSubscriptionEntry(subscriptionEntry.SubscriptionHash);
            }
        }
    }
}
