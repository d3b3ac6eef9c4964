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
            private readonly List<IMessage> _received = new List<IMessage>();
            internal readonly ISession Session;

            internal Client()
            {
                ISessionManager manager = PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager");
                Session = manager.CreateClient(Host.ConnectorNode);
                Session.ReceivedEventHandler += (s, e) => { lock (_received) _received.Add(e.Message); };
                Session.Connect();
            }

            internal T Request<T>(IMessage request) where T : IMessage
            {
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
            Assert.Equal(3, exists.DatasourcePriority);
            Assert.Equal(0, exists.DatasourceHash);
            Assert.True(exists.DatasourceOnlineStatus);
            // The first request brings the status of every registered datasource.
            DatasourceStatusMessage status = client.Received<DatasourceStatusMessage>().Single();
            Assert.Equal("Plant", status.DatasourceName);
            Assert.True(status.DatasourceOnlineStatus);

            Assert.Equal(new TagReference("Pump9"), client.Request<TagNotExistReplyMessage>(new TagExistsRequestMessage(new TagReference("Pump9"))).TagReference);

            ResolveTagReplyMessage resolved = client.Request<ResolveTagReplyMessage>(new ResolveTagRequestMessage(Speed));
            Assert.Equal("Plant", resolved.DatasourceName);
            Assert.Equal(TypeCode.Double, resolved.DataType.ValueType);
            Assert.Equal(new List<PropertyId> { PropertyId.Units }, resolved.Properties);
            // A second resolve finds the tag in the tag table under the same hash.
            Assert.Equal(resolved.TagHash, client.Request<ResolveTagReplyMessage>(new ResolveTagRequestMessage(Speed)).TagHash);
            PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager").FinaliseService();
        }
    }
}
