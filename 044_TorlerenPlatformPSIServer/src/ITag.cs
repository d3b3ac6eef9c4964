/*
 * Contract for a server tag, covering its name, data type, property ids, value scaler and default
 * element, together with subscribing and unsubscribing proxies, property and element lookup,
 * element initialisation, marking for removal, cleanup and a check for remaining subscriptions.
 */
using System.Collections.Generic;

namespace Torleren.Platform.PSI.Server
{
    public interface ITag
     {
        string Name { get; }
        TypeDescriptor DataType { get; }
        IList<PropertyId> Properties { get; }
        IValueScaler ValueScaler { get; }
        ITagElement DefaultTagElement { get;}
        bool IsMarkedForRemoval { get; }

        void Subscribe(SubscriptionProxy subProxy, IList<PSIAttribute> attributes, bool active, out ISubscription subAdded);
        void Unsubscribe(SubscriptionProxy subProxy, out ISubscription subRemoved);
        TagProperty GetProperty(PropertyId id);
        ITagElement GetElement(string elementName, out bool elementJustCreated);
        void InitializeElement(TagValue tagValue, string elementName);
        void MarkForRemoval();
        void Cleanup();
        bool HasSubscription();
    }
}
