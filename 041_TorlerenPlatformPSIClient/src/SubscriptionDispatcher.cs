using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torleren.Platform.Logging;
using Torleren.Platform.Transport;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Instrumentation;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// The SubscriptionDispatcher is used to dispatch subscription data
    /// received to the appropriate SessionProxy:RemoteSubscription pair
    /// </summary>
    internal class SubscriptionDispatcher : IDisposable
    {
        #region Private Members

        // Maintain a record of Opened Sessions and their Subscriptions
        private Dictionary<SessionProxy, Dictionary<Int64, RemoteSubscription>> _sessionToSubscriptionMap;

        // The InvalidSubscriptionId value
        public static readonly long InvalidSubscriptionId = Int64.MinValue;

        // A reference back to the client object
        ClientBase _client;

        // send out an initial subquality update of unknown status upon subscription creation
        const bool SEND_INITIAL_UPDATE = true;

        // Start the subscription id counter just above the minimum value
        Int64 _currentSubscriptionId = -9223372036854775807; // Int64. -2^63 + 1;
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor 
        /// </summary>
        public SubscriptionDispatcher(ClientBase client)
        {
            // Each session gets its own inner map of id to subscription. That inner map is created
            // on the first Subscribe for the session, not here.
            _client = client;
            _sessionToSubscriptionMap = new Dictionary<SessionProxy, Dictionary<Int64, RemoteSubscription>>();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SubscriptionDispatcher()
        {
            // The finalizer passes false, so it leaves the map alone. Only an explicit Dispose
            // clears it.
            Dispose(false);
        }

        /// <summary>
        /// Subscribe a subscription completer.  Generates a new
        /// SubcriptionId that is sent with the Subscribe message
        /// The SessionProxy and Subscription are mapped using the SubscriptionId
        /// </summary>
        public void Subscribe(RemoteSubscription subscription, RemoteTagKey tagKey, out long subscriptionId)
        {
            // Generate a (probably) unique id for the subscription
            subscriptionId = generateSubscriptionId();

            // Generate the subscription request ...
            SubscribeRequestMessage requestMsg = new SubscribeRequestMessage(subscriptionId, tagKey.TagHash, subscription.TagElemRef.TagElementName, subscription.Attributes,SEND_INITIAL_UPDATE);

            // Now map the subscription ...
            Dictionary<long, RemoteSubscription> currentSessionMap = null;
            // A session has an entry only while it has been subscribed on and has not
            // disconnected. SessionDisconnected removes the entry entirely.
            if (!_sessionToSubscriptionMap.TryGetValue(tagKey.Session, out currentSessionMap))
            {
                // Create a new map for this SessionProxy
                currentSessionMap = new Dictionary<long, RemoteSubscription>();
                _sessionToSubscriptionMap.Add(tagKey.Session, currentSessionMap);
            }

            // Write a debug trace message ...
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client sending SUBSCRIBE request (tag, subscriptionId, server)", 30, TraceEventType.Verbose, "PSIClient", new Object[] { subscription.TagElemRef, subscriptionId, tagKey.Session.Session.Name });
            }

            // Increment local : client subscriptions
            CounterCategoryBase<ClientCounters>.Instance.Increment(ClientCounters.SubscriptionSentPerSecond, 1L);

            // Send off the subscription request and map
            tagKey.Session.Send(requestMsg);
            // The mapping is added only after Send returns. If Send throws, no entry is left for
            // an id the server never received. An id already in the map would make Add throw.
            currentSessionMap.Add(subscriptionId, subscription);
        }

        /// <summary>
        /// Unsubscribe a subscription completer.  The subscriptionId is used to look up
        /// the subscription.
        /// </summary>
        public void Unsubscribe(long subscriptionId, RemoteTagKey tagKey)
        {
            // Make sure we have a subscription map for the session.  We don't actually
            // need it unless the session is active when we remove it, however...
            LookupSubscription(subscriptionId, tagKey.Session);

            // Generate the unsubscription request ...
            UnsubscribeMessage unsubscribeRequestMsg = new UnsubscribeMessage(subscriptionId, tagKey.TagHash);

            // Remove the subscription from the session map
            Dictionary<long, RemoteSubscription> currentSessionMap = null;
            // Removing an unknown id does nothing. The entry goes even when the session is
            // inactive, so later notifications for this id are logged as unknown.
            if (_sessionToSubscriptionMap.TryGetValue(tagKey.Session, out currentSessionMap))
            {
                currentSessionMap.Remove(subscriptionId);
            }

            // On an inactive session no UNSUBSCRIBE is sent, but the local mapping has already
            // been dropped above.
            if (tagKey.Session.State == ConnectionState.Active)   // only send unsubscription if connection is active
            {
                // Write a debug trace message ...
                if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
                {
                    Logger.Write("", "client sending UNSUBSCRIBE request (subscriptionId, server)", 30, TraceEventType.Verbose, "PSIClient", new Object[] { subscriptionId, tagKey.Session.Session.Name });
                }

                // Increment local : client subscriptions
                CounterCategoryBase<ClientCounters>.Instance.Increment(ClientCounters.UnsubscriptionSentPerSecond, 1L);

                // Send the unsubscription request
                tagKey.Session.Send(unsubscribeRequestMsg);
            }
        }

        #endregion

        #region HelperRoutines
        /// <summary>
        /// Implementing IDisposable per best practices
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose to release the subscription maps
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path clears the map. The finalizer path touches no managed
            // state.
            if (disposing)
            {
                // clear the subscription maps
                _sessionToSubscriptionMap.Clear();
            }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// the underlying session has become disconnected.  can clear our outstanding subscriptions
        ///  
        /// </summary>
        /// <param name="session"></param>
        internal void SessionDisconnected(SessionProxy session)
        {
            Dictionary<long, RemoteSubscription> currentSessionMap = null;
            // is this a session for which we have outstanding subscriptions
            if (_sessionToSubscriptionMap.TryGetValue(session, out currentSessionMap))
            {
                // clear the dictionary then remove the session from our map
                currentSessionMap.Clear();
                // After this, notifications for the session's old ids are logged as unknown.
                // Unsubscribe calls for them find nothing to remove.
                _sessionToSubscriptionMap.Remove(session);
            }
        }
        #endregion

        #region UnsolicitedMessageHandlers

        /// <summary>
        /// Handler for message types : SubscribeReplyMessage, SubscribeReplyLightMessage
        /// </summary>
        [MessageHandler(typeof(SubscribeReplyMessage))]
        [MessageHandler(typeof(SubscribeReplyLightMessage))]
        private void HandleSubscribeReplyReceivedEvent(
            SessionProxy sender,
            Torleren.Platform.Transport.IMessage message,
            ITask originatingTask)
        {
            // Exactly one of replyMsg and replyLightMsg ends up non-null. A message of neither
            // type makes this cast throw InvalidCastException.
            SubscribeReplyLightMessage replyLightMsg = null;
            var replyMsg = message as SubscribeReplyMessage;
            if (null == replyMsg)
                replyLightMsg = (SubscribeReplyLightMessage)message;

            // Write a debug trace message ...
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client received SUBSCRIBE reply message (subHash, quality, value, server)", 30, TraceEventType.Verbose, "PSIClient", 
                    new Object[] 
                    { 
                        replyMsg != null ? replyMsg.SubscriptionHash: replyLightMsg.SubscriptionHash,
                        replyMsg != null ? replyMsg.SubscriptionQuality: replyLightMsg.SubscriptionQuality,
                        replyMsg != null ? replyMsg.TagValue.Value: replyLightMsg.TagValueLight.Value,
                        sender.Session.Name
                    });
            }

            // Process as though it was a SubscribeNotifyMessage, to avoid duplication
            BaseSubscriptionReplyMessage notification = null;
            if (replyMsg != null)
            {
                // The reply is turned into a notify message so the initial value goes through the
                // same path as later updates.
                notification = new SubscriptionNotifyMessage(replyMsg.SubscriptionHash, replyMsg.TagValue);
            }
            else
            {
                notification = new SubscriptionNotifyLightMessage(replyLightMsg.SubscriptionHash, replyLightMsg.TagValueLight);
            }

            NotifySubscription(notification, sender);

        }

        /// <summary>
        /// Handler for message types : SubscriptionNotifyMessage, SubscriptionNotifyLightMessage
        /// </summary>
        [MessageHandler(typeof(SubscriptionNotifyLightMessage))]
        [MessageHandler(typeof(SubscriptionNotifyMessage))]
        private void HandleSubscriptionNotifyReceivedEvent(
            SessionProxy sender,
            Torleren.Platform.Transport.IMessage message,
            ITask originatingTask)
        {
            // The `as` cast yields null for any other message type. NotifySubscription returns
            // early on null.
            var notification = message as BaseSubscriptionReplyMessage;
            // Write a debug trace message ...
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client received SUB-NOTIFY reply message (subHash, value, quality, server)", 30, TraceEventType.Verbose, "PSIClient", new Object[] { notification.SubscriptionHash, notification.TagValue.Value, notification.TagValue.Quality, sender.Session.Name });
            }

            NotifySubscription(notification, sender);
        }

        /// <summary>
        /// Notify a subscription of the updated tag value
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="session"></param>
        private void NotifySubscription(BaseSubscriptionReplyMessage notification, SessionProxy session)
        {
            // Increment local : client subscriptions
            CounterCategoryBase<ClientCounters>.Instance.Increment(ClientCounters.SubscriptionNotifyArrival, 1L);

            // The arrival counter is bumped before this check, so null notifications are still
            // counted.
            if (object.ReferenceEquals(notification, null))
            {
                return;
            }

            // SubscriptionHash carries the id sent in Subscribe. Lookup is per session, so the
            // same id under another session does not match.
            RemoteSubscription subscription = LookupSubscription(notification.SubscriptionHash, session);
            if (subscription != null)
            {
                subscription.Notify(notification.TagValue);
            }
            else
            {
                Logger.Write("Notification arrived for unknown subscription - #" + notification.SubscriptionHash, 0, TraceEventType.Warning, "PSIClient");
            }
        }
        #endregion

        #region Helper Methods ...

        /// <summary>
        /// Generate a new subscription ID.  If we run out of 2^64 combinations, we'll cross that bridge
        /// when we come to it.
        /// </summary>
        private Int64 generateSubscriptionId()
        {
            // The counter starts at -2^63 + 1, so the first id is -9223372036854775806.
            // InvalidSubscriptionId (Int64.MinValue) is not produced until the counter wraps past
            // Int64.MaxValue.
            return _currentSubscriptionId = _currentSubscriptionId + 1;
        }

        /// <summary>
        /// Lookup the subscription for the SubscriptionId
        /// </summary>
        private RemoteSubscription LookupSubscription(long subscriptionId, SessionProxy session)
        {
            // Returns null when either the session or the id is not mapped.
            RemoteSubscription subscription = null;
            Dictionary<long, RemoteSubscription> currentSessionMap = null;
            if (_sessionToSubscriptionMap.TryGetValue(session, out currentSessionMap))
            {
                currentSessionMap.TryGetValue(subscriptionId, out subscription);
            }

            return subscription;
        }
        #endregion
    }
}
