/*
 * Declares what a data source offers the server: identity and configuration flags, Initialise,
 * Start and Stop, tag resolve, read, write, property and subscription operations, and peer
 * messaging and replication. Nearly every operation hands back a Torleren.Platform.Tasks task
 * object instead of a plain result. Changes of status and of the tag set are announced through the
 * four events, which use the two delegate types declared here.
 */
using System;
using System.Collections.Generic;

namespace Torleren.Platform.PSI.Server
{
    /// <summary>
    /// Handler shape for StatusChanged; the whole status change arrives as one DSStatusChangedData
    /// argument.
    /// </summary>
    public delegate void StatusChangedEventHandler(DSStatusChangedData dsStatusChangedData);
    /// <summary>
    /// Shared by TagRemoving, TagRemoved and TagAdded; the tag name is the only data passed.
    /// </summary>
    public delegate void TagEventHandler(string tagName);

    public interface IDataSource
    {
        string Name { get; }
        int Id { get; }        
        bool UsesDynamicTagDefinitions { get; }
        int Version { get; }
        string Type { get; }
        bool StandbyWrite { get; }
        bool Persist { get; }
        void Initialise(Torleren.Platform.Tasks.ITaskQueue taskQueue, Torleren.Platform.Tasks.DelayedEnqueueManager delayedEnqueueManager, int id, string name);
        Torleren.Platform.Tasks.Task<IDataSource, List<String>> Start(double persistanceOffset);
        Torleren.Platform.Tasks.Task Stop();
        Torleren.Platform.Tasks.Task<SubscribeData, SubscriptionProxy> Subscribe(SubscriptionProxy proxy, IList<PSIAttribute> attributes, bool active);
        Torleren.Platform.Tasks.Task<string, ResolveTagData> ResolveTag(string tagName);
        /// <summary>
        /// Besides element name and value, a write carries optional element indices, attributes and
        /// the sending session.
        /// </summary>
        Torleren.Platform.Tasks.Task<WriteTagData, TagWriteStatus> WriteTag(string tagName, string elementName, IPSIValue value, int[] indices, IList<PSIAttribute> attributes, Torleren.Platform.Transport.ISession sender);
        Torleren.Platform.Tasks.Task<ReadTagData, TagValue> ReadTag(string tagName, string elementName, IList<PSIAttribute> attributes);
        Torleren.Platform.Tasks.Task<ReadTagPropertiesData, IList<TagProperty>> ReadTagProperties(string tagName, IList<PropertyId> propertyIds);
        Torleren.Platform.Tasks.Task<SubscriptionProxy> Unsubscribe(SubscriptionProxy proxy);
        /// <summary>
        /// Unlike the other operations this returns a plain int rather than a task object.
        /// </summary>
        int AddPeerDataSource(string server, bool standbyWrite, Torleren.Platform.Transport.ISession session);
        Torleren.Platform.Tasks.Task<Torleren.Platform.Transport.ISession, Torleren.Platform.Transport.IMessage> ReceivePeerRequestMessage(Torleren.Platform.Transport.ISession sender, Torleren.Platform.Transport.IMessage message);
        Torleren.Platform.Tasks.Task<int, Torleren.Platform.Transport.IMessage> ReceivePeerReplyMessage(int peerId, Torleren.Platform.Transport.IMessage message);
        Torleren.Platform.Tasks.Task ReplicateChangesToPeers();
        Torleren.Platform.Tasks.ForkJoinTask SignalShutdownToPeers();
        event StatusChangedEventHandler StatusChanged;
        event TagEventHandler TagRemoving;
        event TagEventHandler TagRemoved;        
        event TagEventHandler TagAdded;
    }
}
