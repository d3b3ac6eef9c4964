using Torleren.Platform.Collections;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// Helper class for SubscriptionsForSession stored in session object
	/// </summary>
	public class SubscriptionsForSession
	{
		/// <summary>
		/// Stores a lookup table containing the subscriptions hash value as key and
		/// the subscription as the value
		/// </summary>
		private KeyNotFoundNullReturnDictionary<long, SubscriptionEntry> _subscriptionHashMap;

		/// <summary>
		/// Parameterless constructor
		/// </summary>
		public SubscriptionsForSession()
		{
			// Lookups for a missing hash return null instead of throwing.
			_subscriptionHashMap = new KeyNotFoundNullReturnDictionary<long, SubscriptionEntry>();
		}

		/// <summary>
		/// Add tag to the subscriptions we store for that session
		/// </summary>
		/// <param name="subscriptionEntry">Subscription object to add</param>
		public void AddSubscriptionEntry(SubscriptionEntry subscriptionEntry)
		{
			// Indexer assignment overwrites any entry already stored under the same hash, without
			// detaching it first.
			_subscriptionHashMap[subscriptionEntry.SubscriptionHash] = subscriptionEntry;
		}

	/// <summary>
	/// Retrive the subscription object that matches the specified hash
	/// </summary>
	/// <param name="subscriptionHash">Hash value of the subscription we are looking for</param>
	/// <returns>The subscription object that matches the specified hash. null if hash not resolved.</returns>
		public SubscriptionEntry GetSubscriptionEntryBySubscriptionHash(long subscriptionHash)
		{
			return _subscriptionHashMap[subscriptionHash];
		}

		/// <summary>
		/// Remove all currently stored subscriptions from the session they are attributed to
		/// </summary>
		public void RemoveAllSubscriptionEntries()
		{
			if (_subscriptionHashMap.Count > 0)
			{
				// Keys are copied first because removing from the dictionary while enumerating its
				// key collection would throw.
				long[] keys = new long[_subscriptionHashMap.Count];
				_subscriptionHashMap.Keys.CopyTo(keys, 0);

				foreach (long key in keys)
				{
					SubscriptionEntry subscriptionEntry = _subscriptionHashMap[key] as SubscriptionEntry;

					// Each subscription is detached from the session before it is dropped from the
					// map.
					subscriptionEntry.DettachSessionFromSubscription();

					_subscriptionHashMap.Remove(key);
				}
			}
		}

		/// <summary>
		/// Remove subscriptions that match the specified hash
		/// </summary>
		/// <param name="subscriptionHash">Hash value identifing the desired subscription to be removed</param>
		public void RemoveSubscriptionEntry(long subscriptionHash)
		{
			// An unknown hash is a no-op.
			if (_subscriptionHashMap.ContainsKey(subscriptionHash))
			{
				SubscriptionEntry subscriptionEntry = _subscriptionHashMap[subscriptionHash] as SubscriptionEntry;

				subscriptionEntry.DettachSessionFromSubscription();

				_subscriptionHashMap.Remove(subscriptionHash);
			}
		}
	}
}
