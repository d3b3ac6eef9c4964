/*
 * Drives the connector end to end. Each test runs its body inside Host.Run, loads the connector
 * with ConnectorLoader, and talks to it through a Client session from the plugin host's session
 * manager, sending request messages and awaiting the replies. The tag Pump1.Speed of the Plant
 * datasource is the shared fixture; setting its value on PlantTag directly is what makes the
 * connector push notifications. The message-based tests finish by finalising the session manager
 * service; the shutdown test calls the connector's and loader's methods directly instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Messages.V1;
using Xunit;

namespace OldPSI
{
    public class ConnectorTests
    {
        /// <summary>
        /// A client session to the connector that keeps what it receives.
        /// </summary>
        internal sealed class Client
        {
            /// <summary>
            /// Filled by the session's receive handler, which may run on another thread; every read
            /// and write of the list takes its lock.
            /// </summary>
            private readonly List<IMessage> _received = new List<IMessage>();
            internal readonly ISession Session;

            internal Client()
            {
                ISessionManager manager = PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager");
                Session = manager.CreateClient(Host.ConnectorNode);
                // Attached before Connect, so messages arriving right after connecting are already
                // kept.
                Session.ReceivedEventHandler += (s, e) => { lock (_received) _received.Add(e.Message); };
                Session.Connect();
            }

            internal T Request<T>(IMessage request) where T : IMessage
            {
                // Request cannot pair a reply with its request; it waits only until one more
                // message of type T has arrived than before, so requests must go one at a time and
                // T must be the reply type that request produces.
                int before = Count<T>();
                Assert.True(Session.Send(request));
                Host.WaitFor(() => Count<T>() > before);
                return Received<T>().Last();
            }

            internal int Count<T>()
            {
                return Received<T>().Count;
            }

            internal List<T> Received<T>()
            {
                lock (_received)
                    return _received.OfType<T>().ToList();
            }
        }

        private static readonly TagReference Speed = new TagReference("Pump1.Speed");

        [Fact]
        public void LoadedConnectorAnswersTagExistsAndResolveForItsDatasources()
        {
            Host.Run(ExistsAndResolve);
        }

        private static void ExistsAndResolve()
        {
            ConnectorLoader loader = new ConnectorLoader();
            loader.Load();
            Assert.Equal("Connector", ((ServiceProviderDescriptor)loader.Connector).ServiceName);
            Client client = new Client();

            TagExistsReplyMessage exists = client.Request<TagExistsReplyMessage>(new TagExistsRequestMessage(Speed));
            Assert.Equal(Speed, exists.TagReference);
            // Hash 0 is the Plant datasource's id as the first one registered; 3 is its registered
            // priority, checked again in the shutdown test.
            Assert.Equal(3, exists.DatasourcePriority);
            Assert.Equal(0, exists.DatasourceHash);
            Assert.True(exists.DatasourceOnlineStatus);
            // The first request brings the status of every registered datasource.
            DatasourceStatusMessage status = client.Received<DatasourceStatusMessage>().Single();
            Assert.Equal("Plant", status.DatasourceName);
            Assert.True(status.DatasourceOnlineStatus);

            // An unknown tag gets a separate reply type, not an exists reply with a flag.
            Assert.Equal(new TagReference("Pump9"), client.Request<TagNotExistReplyMessage>(new TagExistsRequestMessage(new TagReference("Pump9"))).TagReference);

            ResolveTagReplyMessage resolved = client.Request<ResolveTagReplyMessage>(new ResolveTagRequestMessage(Speed));
            Assert.Equal("Plant", resolved.DatasourceName);
            Assert.Equal(TypeCode.Double, resolved.DataType.ValueType);
            Assert.Equal(new List<PropertyId> { PropertyId.Units }, resolved.Properties);
            // A second resolve finds the tag in the tag table under the same hash.
            Assert.Equal(resolved.TagHash, client.Request<ResolveTagReplyMessage>(new ResolveTagRequestMessage(Speed)).TagHash);
            PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager").FinaliseService();
        }

        [Fact]
        public void ConnectorRunsSubscriptionsReadsAndWritesAndPushesChanges()
        {
            Host.Run(SubscribeReadWrite);
        }

        private static void SubscribeReadWrite()
        {
            new ConnectorLoader().Load();
            Client client = new Client();
            PlantTag tag = PlantDatasource.Instance.Tags["Pump1.Speed"];
            List<PSIAttribute> none = new List<PSIAttribute>();
            long tagHash = client.Request<ResolveTagReplyMessage>(new ResolveTagRequestMessage(Speed)).TagHash;

            // 77 is the client's own subscription hash and comes back unchanged; the reply also
            // carries the tag's current value, 12.5.
            SubscribeReplyMessage subscribed = client.Request<SubscribeReplyMessage>(new SubscribeRequestMessage(77, tagHash, TagElementName.FIELD_VQT, none, true));
            Assert.Equal(77, subscribed.SubscriptionHash);
            Assert.Equal(12.5, subscribed.TagValue.Value.GetAsDouble(0));
            Assert.Equal(SubscriptionQuality.Subscribed, subscribed.SubscriptionQuality);
            // The same subscription hash again reuses the datasource subscription.
            client.Request<SubscribeReplyMessage>(new SubscribeRequestMessage(77, tagHash, TagElementName.FIELD_VQT, none, true));
            // Subscribing again with hash 77 leaves the tag with one datasource subscription.
            Assert.Single(tag.Subscriptions);

            tag.Set(20);
            Host.WaitFor(() => client.Count<SubscriptionNotifyMessage>() == 1);
            Assert.Equal(20, client.Received<SubscriptionNotifyMessage>()[0].TagValue.Value.GetAsDouble(0));

            // The write of 30 is confirmed with task id 5, and because the subscription is active
            // it also makes the second notification.
            TagWriteRequestMessage write = new TagWriteRequestMessage(5, TagElementName.FIELD_VQT, new PSIValue<double>(30), new int[0], none);
            write.TagHash = tagHash;
            TagWriteReplyMessage written = client.Request<TagWriteReplyMessage>(write);
            Assert.Equal(5, written.TaskId);
            Assert.Equal(OperationStatus.Succeeded, written.TagWriteStatus.GeneralStatus);
            Host.WaitFor(() => client.Count<SubscriptionNotifyMessage>() == 2);

            // Deactivate, activate and unsubscribe get no reply for Request to wait on; the read
            // that follows each is awaited instead before the effect is checked.
            client.Session.Send(new DeactivateSubscriptionMessage(77, tagHash));
            TagReadReplyMessage read = client.Request<TagReadReplyMessage>(Read(6, tagHash));
            Assert.Equal(6, read.TaskId);
            Assert.Equal(30, read.TagValue.Value.GetAsDouble(0));
            tag.Set(40);
            client.Session.Send(new ActivateSubscriptionMessage(77, tagHash));
            client.Request<TagReadReplyMessage>(Read(7, tagHash));
            // The change to 40 happened while the subscription was deactivated, so no notification
            // came and the count stays 2 after reactivating.
            Assert.Equal(2, client.Count<SubscriptionNotifyMessage>());
            tag.Set(50);
            Host.WaitFor(() => client.Count<SubscriptionNotifyMessage>() == 3);

            client.Session.Send(new UnsubscribeMessage(77, tagHash));
            client.Request<TagReadReplyMessage>(Read(8, tagHash));
            // Unsubscribing removes the datasource subscription from the tag.
            Assert.Empty(tag.Subscriptions);

            // Unknown tags are answered at once with a bad value or a failed write.
            Assert.Equal(Quality.BadGeneral, client.Request<TagReadReplyMessage>(Read(9, tagHash + 100)).TagValue.Quality);
            write = new TagWriteRequestMessage(10, TagElementName.FIELD_VQT, new PSIValue<double>(1), new int[0], none);
            write.TagHash = tagHash + 100;
            Assert.Equal(OperationStatus.FailedInvalidTag, client.Request<TagWriteReplyMessage>(write).TagWriteStatus.GeneralStatus);
            ReadPropertiesRequestMessage properties = new ReadPropertiesRequestMessage(11, new List<PropertyId> { PropertyId.Units });
            properties.TagHash = tagHash + 100;
            Assert.Empty(client.Request<ReadPropertiesReplyMessage>(properties).TagProperties);

            // Clients that asked hear of the datasource going off line.
            PlantDatasource.Instance.GoOffline();
            Host.WaitFor(() => client.Count<DatasourceStatusMessage>() == 2);
            Assert.False(client.Received<DatasourceStatusMessage>()[1].DatasourceOnlineStatus);
            PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager").FinaliseService();
        }

        private static TagReadRequestMessage Read(long taskId, long tagHash)
        {
            TagReadRequestMessage read = new TagReadRequestMessage(taskId, TagElementName.FIELD_VQT, new List<PSIAttribute>());
            read.TagHash = tagHash;
            return read;
        }

        [Fact]
        public void LoaderShutdownUnregistersTheDatasourcesWhichTheConnectorThenFreezes()
        {
            Host.Run(LoaderShutdown);
        }

        private static void LoaderShutdown()
        {
            ConnectorLoader loader = new ConnectorLoader();
            loader.Load();
            BaseConnector connector = (BaseConnector)loader.Connector;
            PlantDatasource plant = PlantDatasource.Instance;
            // Plant, registered first, gets id 0.
            Assert.Equal(0, connector.GetHashCodeForDatasource("Plant"));
            // A name never registered gets no id, not the first datasource's 0.
            Assert.Equal(-1, connector.GetHashCodeForDatasource("Mill"));
            // A name already registered keeps its datasource and priority.
            connector.RegisterDatasource("Plant", 9, new PlantDatasource());
            IDatasource source;
            int hash;
            short priority;
            Assert.True(connector.TagExists(Speed, out source, out hash, out priority));
            Assert.Equal(3, priority);
            Assert.Equal(0, hash);
            // After the loader's shutdown the tag is no longer found and hash is -1, but the
            // datasource itself has not been shut down yet.
            loader.Shutdown();
            Assert.False(connector.TagExists(Speed, out source, out hash, out priority));
            Assert.Equal(-1, hash);
            Assert.Empty(plant.Shutdowns);
            connector.Shutdown(ConnectorShutdownMode.Graceful);
            // The second graceful shutdown adds nothing: the datasource records one Freeze
            // shutdown in all.
            connector.Shutdown(ConnectorShutdownMode.Graceful);
            Assert.Equal(DatasourceShutdownMode.Freeze, Assert.Single(plant.Shutdowns));

            // Registered again, the datasource gets a new id.
            loader.Load();
            // Ids are not reused: Plant registered again gets 1, not its old 0.
            Assert.Equal(1, connector.GetHashCodeForDatasource("Plant"));
            Assert.True(connector.TagExists(Speed, out source, out hash, out priority));
            Assert.Equal(1, hash);
        }
    }
}
