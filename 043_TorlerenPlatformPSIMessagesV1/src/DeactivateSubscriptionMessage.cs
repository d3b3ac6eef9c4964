/*
 * Subscription deactivation request with no fields of its own; its body is only the inherited
 * subscription hash and tag hash.
 */
using System;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class DeactivateSubscriptionMessage : BaseSubscriptionRequestMessage
    {
        public DeactivateSubscriptionMessage(Int64 subscriptionHash, Int64 tagHash)
            : base(subscriptionHash, tagHash)
        {
        }

        public DeactivateSubscriptionMessage()
        {
        }
    }
}
