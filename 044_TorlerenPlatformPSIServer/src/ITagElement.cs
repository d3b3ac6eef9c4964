/*
 * Contract for one named value inside a tag, implemented in this code by TagBaseElement and,
 * through it, by TagElement and TagElementProxy. It carries the value, type, scaler, owning tag,
 * access, persistence and replication flags, and subscription handling.
 */
using System.Collections.Generic;

namespace Torleren.Platform.PSI.Server
{
    public interface ITagElement
    {
        string Name { get; }
        TypeDescriptor DataType { get; }
        TagValue Value { get; }
        IValueScaler ValueScaler { get; }
        Tag Tag {get;}
        bool ReadOnly { get;} 
        bool Persist { get; } 
        bool ReplicateToPeers {get;}
        /// <summary>
        /// The only settable member here; TagBaseElement sets it to true when a local change on a
        /// replicating element has to reach peers.
        /// </summary>
        bool IsDirtyForReplication { get; set; }

        void SetValue(TagValue value, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode);
        void SetValueOnWrite(TagValue value, ValueUpdateMode valueUpdateMode, int[] indices);

        void Subscribe(SubscriptionProxy subProxy, IList<PSIAttribute> attributes, bool active, out ISubscription subAdded);
        void Unsubscribe(SubscriptionProxy subProxy, out ISubscription subRemoved);        
        bool HasSubscription();
    }
}
