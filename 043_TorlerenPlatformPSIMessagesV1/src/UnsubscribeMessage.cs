/*
 * Unsubscribe request with no fields of its own; its body is only the inherited subscription hash
 * and tag hash.
 */
using System;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class UnsubscribeMessage : BaseSubscriptionRequestMessage
    {
        public UnsubscribeMessage(Int64 subscriptionHash, Int64 tagHash)
            : base(subscriptionHash, tagHash)
        {
        }

        public UnsubscribeMessage()
        {
        }
    }
}
