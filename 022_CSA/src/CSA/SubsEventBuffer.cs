/*
 * Holds the data of one subscription event: the subscription handle, event type, instance pointer
 * and subscription proxy. Equality and hashing use the callback, instance pointer, handle and
 * event type.
 */
using CSA;
using Torleren.Platform.PSI.Client;
using Torleren.Platform.PSI;
using Torleren.Platform.Logging;

namespace CSA
{
    #region helper classes   
        internal partial class SubsEventBuffer
        {
            public SubsEventBuffer()
            {
            }

            public int hSubscription;
            public SubsEvent eventType;
            unsafe public void* pInst;
            public SubscriptionProxy subscriptionProxy;

            public override bool Equals(object other)
            {
                return (other != null) && (this.GetType() == other.GetType())
                        && Equals((SubsEventBuffer)other);
            }

            unsafe public virtual bool Equals(SubsEventBuffer other)
            {
                // subscriptionProxy is not compared, so buffers that differ only in their proxy
                // are equal.
                return (other != null) &&
                    (this.fnCallBack == other.fnCallBack) &&
                    (this.pInst == other.pInst) &&
                    (this.hSubscription == other.hSubscription) &&
                    (this.eventType == other.eventType);
            }

            unsafe public override int GetHashCode()
            {
                // XORs the event type value and the handle with the pointer and the callback, each
                // cast to int. It uses only fields that Equals compares, so equal buffers hash
                // alike.
                return (int) this.eventType ^ this.hSubscription ^ (int) this.pInst ^ (int) this.fnCallBack;
            }
        }
    #endregion //helper
}
