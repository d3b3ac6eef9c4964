/*
 * Forwards a datasource subscription's value changes to one client session as notify messages
 * tagged with the client's subscription hash, until detached.
 */
using Torleren.Platform.Logging;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// A client's subscription, under the hash the client chose: each value change of the
    /// datasource subscription is pushed to the client's session until the entry is detached.
    /// </summary>
    public class SubscriptionEntry
    {
        private readonly long _subscriptionHash;
        private readonly ISubscription _subscription;
        /// <summary>
        /// Not readonly: detaching clears it, and the handler treats null as detached.
        /// </summary>
        private ISession _session;

        public SubscriptionEntry(long subscriptionHash, ISubscription subscription, ISession session)
        {
            _subscriptionHash = subscriptionHash;
            _subscription = subscription;
            _session = session;
            _subscription.OnValueChanged += SubscriptionOnValueChanged;
        }

        public long SubscriptionHash
        {
            get { return _subscriptionHash; }
        }

        public ISubscription Subscription
        {
            get { return _subscription; }
        }

        public void DettachSessionFromSubscription()
        {
            // Unhooking stops new notifications; a handler already running may still send once
            // with its own copy of the session.
            _subscription.OnValueChanged -= SubscriptionOnValueChanged;
            _session = null;
        }

        private void SubscriptionOnValueChanged(object sender, ValueChangedEventArgs e)
        {
            // A local copy, so a detach between the null check and Send cannot turn into a null
            // dereference.
            ISession session = _session;
            if (session == null)
                return;

            TagValue value = default(TagValue);
            _subscription.ReadValue(ref value);
            // A failed send is logged and not rethrown, so it does not escape into the
            // subscription's event raiser.
            try
            {
                session.Send(new SubscriptionNotifyMessage(_subscriptionHash, value));
            }
            catch (SessionException ex)
            {
                Logger.Write(ex.Message, 0, System.Diagnostics.TraceEventType.Error, Category.System);
            }
        }
    }
}
