/*
 * Subscription activation request with no fields of its own, so its wire form is just the
 * inherited subscription hash and tag hash.
 */
using System;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class ActivateSubscriptionMessage : BaseSubscriptionRequestMessage
    {
        public ActivateSubscriptionMessage(Int64 subscriptionHash, Int64 tagHash)
            : base(subscriptionHash, tagHash)
        {
        }

        public ActivateSubscriptionMessage()
        {
        }
    }
}
