using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// OnewaySubscription is use to handle any subscription control type messages.
	/// This does not require any reply messages and is used to Activate, Deactivate or Unsubscribe
	/// for subscriptions.
	/// </summary>
	public sealed class OnewaySubscriptionHandler : BaseConnectorMessageHandler
	{
		public OnewaySubscriptionHandler(DataAccessFacade dataAccessFacade)
			: base(dataAccessFacade)
		{
		}

		public override BasePsiReplyMessage ProcessRequest(BasePsiRequestMessage request, BaseConnector connector, ISession session)
		{
			// Only message types registered for this handler reach it; any other type makes
			// subscriptionMsg null and the next line throws.
			var subscriptionMsg = request as BaseSubscriptionRequestMessage;
			

			// The lookup is per session, so one session cannot change another session's
			// subscription.
			SubscriptionEntry se = DataAccessFacade.GetExistingSubscriptionFor(subscriptionMsg.SubscriptionHash, session);
			if (null != se)
			{
				var subscription = (se).Subscription;
				// An unknown hash, or an entry without a subscription, is silently ignored.
				if (null != subscription)
				{
					if (subscriptionMsg is ActivateSubscriptionMessage)
					{
						subscription.Activate();
					}
					else if (subscriptionMsg is DeactivateSubscriptionMessage)
					{
						subscription.Deactivate();
					}
					else if (subscriptionMsg is UnsubscribeMessage)
					{
                        //remove the subscription from the underlying datasource
						subscription.Unsubscribe();

                        //remove the subscription from the session and tell it to detatch from the server
                        DataAccessFacade.RemoveSubscription(se, session);
					}
				}
			}

			// Oneway messages never get a reply.
			return null;
		}
	}
}
