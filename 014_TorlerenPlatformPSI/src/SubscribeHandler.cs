/*
 * Subscribes a session to a tag found by its hash, reusing any subscription the facade already
 * holds for that subscription hash and session. It replies with the subscription's quality and
 * current value; when the facade will not store a new entry, the reply keeps the Subscribing state
 * and a BadGeneral value. A missing tag, or one without a tag object, is logged and gives a null
 * reply.
 */
using System;
using Torleren.Platform.Collections;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// Handles subscribe requests and replies with the current value and quality of the subscription.
	/// </summary>
	public sealed class SubscribeHandler : BaseConnectorMessageHandler
	{
		public SubscribeHandler(DataAccessFacade dataAccessFacade) : base(dataAccessFacade)
		{
		}

		public override BasePsiReplyMessage ProcessRequest(BasePsiRequestMessage request, BaseConnector connector, ISession session)
		{
			SubscribeReplyMessage subscribeReplyMessage = null;
			SubscribeRequestMessage subscribeMessage = request as SubscribeRequestMessage;
			TagEntry tagEntry;
			ISubscription subscription = null;

			TagValue tagValue = default(TagValue);
			// This default value remains in the reply whenever no subscription entry ends up
			// stored.
			tagValue.Quality = Quality.BadGeneral;

			subscribeReplyMessage = new SubscribeReplyMessage(subscribeMessage.SubscriptionHash, tagValue, SubscriptionQuality.Subscribing);

			tagEntry = this.DataAccessFacade.GetTagEntryByTagHash(subscribeMessage.TagHash);
			
			if (tagEntry != null && tagEntry.TagObject != null)
			{
				ITag tag = tagEntry.TagObject;
				SubscriptionEntry subscriptionEntry = DataAccessFacade.GetExistingSubscriptionFor(subscribeMessage.SubscriptionHash, session);

				if (null == subscriptionEntry)
				{
					subscription = tag.Subscribe(subscribeMessage.Attributes, subscribeMessage.Active);
					subscriptionEntry = DataAccessFacade.CreateSubscriptionEntry(subscribeMessage.TagHash, subscribeMessage.SubscriptionHash, subscription, session);
					// The facade did not store the entry, so the subscription just made on the tag
					// is undone and the default reply is sent.
					if (null == subscriptionEntry)
					{
						subscription.Unsubscribe();
					}
				}
				else
				{
					subscription = subscriptionEntry.Subscription;
				}

				if (null != subscriptionEntry)
				{
					// The quality is read before the value, and a new reply is built because the
					// value is given only through the constructor.
					subscribeReplyMessage.SubscriptionQuality = subscription.Quality;
					subscription.ReadValue(ref tagValue);
					subscribeReplyMessage = new SubscribeReplyMessage(subscribeMessage.SubscriptionHash, tagValue, subscribeReplyMessage.SubscriptionQuality);
				}
			}
			else
			{
				Logger.Write("Attempt to subscribe to tag with hash value " + subscribeMessage.TagHash + " - tag does not exists", System.Diagnostics.TraceEventType.Error, Category.System);
				return null;
			}

			return subscribeReplyMessage;
		}
	}
}
