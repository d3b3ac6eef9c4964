/*
 * Tests the cluster manager against the plug-ins that OldPSI Host.Run loads. A listener is started
 * behind Cluster2's connector host. The test then enables and disables the two configured clusters
 * and checks the ClusterSendState of each send. Replies are routed to handlers registered per
 * message type, and the test checks this with TagExists requests answered by the Plant datasource.
 * It also checks that a handler stops hearing replies once it is unregistered.
 */
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.PSI.PSIClient;
using Xunit;

namespace OldPSI
{
    public class ClusterManagerTests
    {
        private static readonly TagReference Speed = new TagReference("Pump1.Speed");

        [Fact]
        public void ClusterManagerSendsToEnabledClustersAndDispatchesRepliesByType()
        {
            Host.Run(Clusters);
        }

        private static void Clusters()
        {
            // The plug-ins have to be loaded before the services can be looked up by name.
            new ConnectorLoader().Load();
            ISessionManager sessions = PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager");
            // Only Cluster2's host gets a listener here. Cluster1 is not given one in this test.
            sessions.CreateListener("Scope/Cluster2/PSIConnector/Host2").Listen();
            IClusterManager manager = PluginHost.Instance.GetServiceByName<IClusterManager>("ClusterManager");
            Assert.Equal(new[] { "Cluster1", "Cluster2" }, manager.Clusters.OrderBy(name => name));
            // The upper-case name exercises a case-insensitive lookup. cluster1 is used
            // afterwards, so a failed lookup would make the test fail.
            ICluster cluster1 = manager.GetCluster("CLUSTER1");
            ICluster cluster2 = manager.GetCluster("Cluster2");
            // With no cluster enabled, a default send reports that no clusters were found, and a
            // send to all reports that the cluster is disabled.
            Assert.Equal(ClusterSendState.FailureNoClustersFound, manager.SendDefault(new TagExistsRequestMessage(Speed)));
            Assert.Equal(ClusterSendState.FailureClusterDisabled, manager.Send(new TagExistsRequestMessage(Speed)));

            List<TagExistsOffer> offers = new List<TagExistsOffer>();
            List<DatasourceStatus> statuses = new List<DatasourceStatus>();
            List<SessionStatusUpdate> updates = new List<SessionStatusUpdate>();
            MessageReceivedHandler offer = (session, message) => { lock (offers) offers.Add(new TagExistsOffer(session, (TagExistsReplyMessage)message)); };
            manager.RegisterReceiveHandlerFor<TagExistsReplyMessage>(offer);
            manager.RegisterReceiveHandlerFor<DatasourceStatusMessage>((session, message) => { lock (statuses) statuses.Add(new DatasourceStatus(session, (DatasourceStatusMessage)message)); });
            manager.OnSessionConnect += (s, e) => { lock (updates) updates.Add(new SessionStatusUpdate((ISession)s, ((ISession)s).State)); };

            cluster1.Enable();
            Assert.Equal(ClusterState.Enabled, cluster1.State);
            // Enabling the cluster raises exactly one connect event, and its recorded state is
            // Connected.
            Assert.Equal(SessionStates.Connected, updates.Single().Message);
            Assert.Equal(ClusterSendState.Success, manager.SendDefault(new TagExistsRequestMessage(Speed)));
            Host.WaitFor(() => offers.Count == 1 && statuses.Count == 1);
            // Priority 3 and the name "Plant" come from PlantDatasource. The name is the service
            // name it is registered under.
            Assert.Equal(3, offers[0].Message.DatasourcePriority);
            Assert.Equal("Plant", statuses[0].Message.DatasourceName);
            // Both the offer and the status arrived on the same session.
            Assert.Same(offers[0].Session, statuses[0].Session);

            // With two clusters enabled a default send has no cluster to go to; a send to all
            // reaches the one behind which the connector listens.
            cluster2.Enable();
            Assert.Equal(ClusterSendState.FailureNoClusterSpecified, manager.SendDefault(new TagExistsRequestMessage(Speed)));
            Assert.Equal(ClusterSendState.Success, manager.Send(new TagExistsRequestMessage(Speed)));
            Host.WaitFor(() => offers.Count == 2);
            // The second Disable on an already disabled cluster is allowed. With one cluster
            // enabled again, a default send goes through.
            cluster2.Disable();
            cluster2.Disable();
            Assert.Equal(ClusterSendState.Success, manager.SendDefault(new TagExistsRequestMessage(Speed)));
            Host.WaitFor(() => offers.Count == 3);
            // An unregistered handler hears no more replies.
            int later = 0;
            manager.UnregisterReceiveHandlerFor<TagExistsReplyMessage>(offer);
            // The new handler counts replies. Checking that offers stays at 3 shows the removed
            // handler got nothing.
            manager.RegisterReceiveHandlerFor<TagExistsReplyMessage>((session, message) => System.Threading.Interlocked.Increment(ref later));
            Assert.Equal(ClusterSendState.Success, manager.SendDefault(new TagExistsRequestMessage(Speed)));
            Host.WaitFor(() => later == 1);
            Assert.Equal(3, offers.Count);

            cluster1.Disable();
            // Disabling the last enabled cluster makes a default send fail again with no clusters
            // found.
            Assert.Equal(ClusterSendState.FailureNoClustersFound, manager.SendDefault(new TagExistsRequestMessage(Speed)));
            sessions.FinaliseService();
        }
    }
}
