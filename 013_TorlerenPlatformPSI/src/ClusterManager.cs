/*
 * Builds clusters from the session manager's configuration tree and serves them as one service.
 * InitialiseService creates a client and turns each child item tagged Cluster into a Cluster whose
 * sessions come from its PSIConnector server node. Send broadcasts to all clusters, while
 * SendDefault proceeds only when exactly one cluster is enabled, using a count kept from each
 * cluster's state-change event. Sent and received events from all sessions feed one
 * MessageDispatcher that calls handlers registered per message type. Subscriptions reach only the
 * clusters and sessions that exist when they are attached.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Torleren.Platform.Logging;

using Torleren.Platform.PluginFramework;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
   [ImplementsService(typeof(IClusterManager))]
   [ServiceImplementer]
   public class ClusterManager : ServiceProviderDescriptor, IClusterManager
   {
      #region Public Methods & Fields

      /// <summary>
      /// Adds the Scope entry to the host environment only when it is absent, so a value set
      /// elsewhere is kept.
      /// </summary>
      public ClusterManager()
      {
         if (!PluginHost.Instance.HostEnvironment.ContainsKey(scopeProperty))
            PluginHost.Instance.HostEnvironment.Add(scopeProperty, scope);
      }

      public IList<string> Clusters
      {
         // Snapshot of the cluster names. The dictionary is created in InitialiseService, so that
         // method must have run first.
         get { return new List<string>(clusters.Keys); }
      }

      /// <summary>
      /// Return the cluster with the given name.
      /// Return null if there is no cluster with the given name;
      /// </summary>
      public ICluster GetCluster(string name)
      {
         // Matching ignores case because of the comparer chosen in InitialiseService, so "east"
         // finds a cluster named "East".
         if (clusters.ContainsKey(name))
         {
            return clusters[name];
         }
         return null;
      }

      #region Message Handling Methods
      public ClusterSendState Send(IMessage message)
      {
         ClusterSendState returnState = ClusterSendState.FailureNoClustersFound;

         // Every cluster is asked, and disabled ones answer FailureClusterDisabled. The result is
         // Success if any cluster succeeded, otherwise the last cluster's result, and
         // FailureNoClustersFound when there are no clusters.
         foreach (ICluster cluster in clusters.Values)
         {
            ClusterSendState clusterSendState = cluster.Send(message);
            if (returnState != ClusterSendState.Success)
            {
               returnState = clusterSendState;
            }
         }
         return returnState;
      }

      public ClusterSendState SendDefault(IMessage message)
      {
         long countClustersEnabled = Interlocked.Read(ref countEnabled);

         if (countClustersEnabled == 0)
         {
            return ClusterSendState.FailureNoClustersFound;
         }

         // Example: two enabled clusters give FailureNoClusterSpecified. With exactly one, Send
         // still visits every cluster, but only the enabled one can return Success.
         if (countClustersEnabled > 1)
         {         
            return ClusterSendState.FailureNoClusterSpecified;
         }

         return Send(message);
      }

      /// <summary>
      /// Register a generic received data handler for all sessions
      /// </summary>
      public void RegisterReceiveHandlerFor<T>(MessageReceivedHandler handler) where T : IMessage
      {
         // Registrations go to the single dispatcher, which already receives events from every
         // session wired in InitialiseService. The dispatcher exists only after that method
         // completes.
         messageDispatcher.RegisterReceiveHandlerFor<T>(handler);
      }

      /// <summary>
      /// Unregister a generic received data handler for all sessions
      /// </summary>
      public void UnregisterReceiveHandlerFor<T>(MessageReceivedHandler handler) where T : IMessage
      {
         messageDispatcher.UnregisterReceiveHandlerFor<T>(handler);
      }

      /// <summary>
      /// Register a generic sent data handler for all sessions
      /// </summary>
      public void RegisterSentHandlerFor<T>(MessageSentHandler handler) where T : IMessage
      {
         messageDispatcher.RegisterSentHandlerFor<T>(handler);
      }

      /// <summary>
      /// Unregister a generic sent data handler for all sessions
      /// </summary>
      public void UnregisterSentHandlerFor<T>(MessageSentHandler handler) where T : IMessage
      {
         messageDispatcher.UnregisterSentHandlerFor<T>(handler);
      }

      /// <summary>
      /// Register a generic send failed data handler for all sessions
      /// </summary>
      public void RegisterFailedHandlerFor<T>(MessageFailedHandler handler) where T : IMessage
      {
         messageDispatcher.RegisterFailedHandlerFor<T>(handler);
      }

      /// <summary>
      /// Unregister a generic send failed data handler for all sessions
      /// </summary>
      public void UnregisterFailedHandlerFor<T>(MessageFailedHandler handler) where T : IMessage
      {
         messageDispatcher.UnregisterFailedHandlerFor<T>(handler);
      }
      #endregion
      #region Events
      public event EventHandler<SessionEventArgs> OnSessionConnect
      {
         add
         {
            // Forwarded to each current cluster, which forwards it to its sessions; clusters
            // created afterwards do not get the handler.
            foreach (ICluster cluster in clusters.Values)
            {
               cluster.OnSessionConnect += value;
            }
         }
         remove
         {
            foreach (ICluster cluster in clusters.Values)
            {
               cluster.OnSessionConnect -= value;
            }
         }
      }

      public event EventHandler<SessionEventArgs> OnSessionDisconnect
      {
         add
         {
            foreach (ICluster cluster in clusters.Values)
            {
               cluster.OnSessionDisconnect += value;
            }
         }
         remove
         {
            foreach (ICluster cluster in clusters.Values)
            {
               cluster.OnSessionDisconnect -= value;
            }
         }
      }

      public event EventHandler<SessionEventArgs> OnDataSend
      {
         add
         {
            foreach (ICluster cluster in clusters.Values)
            {
               cluster.OnDataSend += value;
            }
         }
         remove
         {
            foreach (ICluster cluster in clusters.Values)
            {
               cluster.OnDataSend -= value;
            }
         }
      }

      public event EventHandler<SessionEventArgs> OnDataReceive
      {
         add
         {
            foreach (ICluster cluster in clusters.Values)
            {
               cluster.OnDataReceive += value;
            }
         }
         remove
         {
            foreach (ICluster cluster in clusters.Values)
            {
               cluster.OnDataReceive -= value;
            }
         }
      }

      /// <summary>
      /// Subscribers to the manager-level state event, invoked from clusterStateChangeHandler after
      /// the enabled count is updated.
      /// </summary>
      private EventHandler<EventArgs> onClusterStateChange;
      public event EventHandler<EventArgs> OnClusterStateChange
      {
         add
         {
            onClusterStateChange += value;
         }
         remove
         {
            onClusterStateChange -= value;
         }
      }
      #endregion


      #region IService Implementation
      public void InitialiseService()
      { 
         // Created before any early return, so Clusters and GetCluster still work (and find
         // nothing) when the session manager cannot be resolved.
         clusters = new Dictionary<string, ICluster>(StringComparer.InvariantCultureIgnoreCase);

         sessionManager = PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager");

         if (sessionManager == null)
         {
            Logger.Write("Cluster Manager Initialise - Cannot resolve the network Session Manager", System.Diagnostics.TraceEventType.Critical, Category.Setup);

            return;
         }

         sessionManager.SessionAddedEventHandler += new EventHandler<CacheEventArgs>(sessionAddedEventHandler);
         sessionManager.SessionRemovedEventHandler += new EventHandler<CacheEventArgs>(sessionRemovedEventHandler);

         // The client's cache item is the root of the tree scanned below. If the client is null or
         // is not an ICacheItem, no clusters are built and no dispatcher is created.
         scopeSession = sessionManager.CreateClient(string.Empty);
         
         ICacheItem item = scopeSession as ICacheItem;

         if (scopeSession == null || item == null)
         {
            Logger.Write("Cluster Manager Initialise - Could not create Network Client", System.Diagnostics.TraceEventType.Critical, Category.Setup);

            return;
         }

         foreach (ICacheItem clusterItem in item.Children)
         {
            // Only direct children are examined, and tags are compared as exact, case-sensitive
            // strings.
            if (clusterItem.Tag == clusterNodeTag)
            {
               createCluster(clusterItem);
            }
         }

         // Wired after the clusters exist, because OnDataReceive and OnDataSend hand the handler
         // to the sessions present at this moment.
         messageDispatcher = new MessageDispatcher();
         OnDataReceive += new EventHandler<SessionEventArgs>(messageDispatcher.MessageReceived);
         OnDataSend += new EventHandler<SessionEventArgs>(messageDispatcher.MessageSent);
      }

      public void FinaliseService()
      {
         if (messageDispatcher == null)
         {
            return;
         }
         // The new delegates compare equal to the ones added in InitialiseService (same target and
         // method), so these removals detach them.
         OnDataReceive -= new EventHandler<SessionEventArgs>(messageDispatcher.MessageReceived);
         OnDataSend -= new EventHandler<SessionEventArgs>(messageDispatcher.MessageSent);
      }

      public ServiceState ServiceState
      {
         // Always reports Started, whatever InitialiseService did.
         get { return Torleren.Platform.PluginFramework.ServiceState.Started; }
      }
      #endregion

      #endregion

      #region Private helper methods

      #region Cache Event Handlers
      private void sessionAddedEventHandler(object obj, CacheEventArgs args)
      {
      }

      private void sessionRemovedEventHandler(object obj, CacheEventArgs args)
      {
      }
      #endregion

      #region Setup helpers
      private void createCluster(ICacheItem clusterItem)
      {
         // A repeated name, or one differing only in case, replaces the earlier entry in the
         // dictionary.
         Cluster cluster = new Cluster(clusterItem.Name);

         clusters[clusterItem.Name] = cluster;

         cluster.OnClusterStateChange += new EventHandler<EventArgs>(clusterStateChangeHandler);

         foreach (ICacheItem item in clusterItem.Children)
         {
            // Sessions are taken only from a child tagged Server named exactly PSIConnector.
            // Within it, Host-tagged children that are also ISession objects join the cluster and
            // other children are skipped.
            if (item.Tag == serverNodeTag && item.Name == connectorsServerNodeName)
            {
               foreach (ICacheItem connectorItem in item.Children)
               {
                  if (connectorItem.Tag == connectorNodeTag)
                  {
                     ISession session = connectorItem as ISession;
                     if (session != null)
                     {
                        session.ConnectingEventHandler += new EventHandler<SessionEventArgs>(sessionStateChangeHandler);
                        session.ConnectedEventHandler += new EventHandler<SessionEventArgs>(sessionStateChangeHandler);
                        session.DisconnectingEventHandler += new EventHandler<SessionEventArgs>(sessionStateChangeHandler);
                        session.DisconnectedEventHandler += new EventHandler<SessionEventArgs>(sessionStateChangeHandler);

                        cluster.AddConnectorSession(session);
                     }
                  }
               }
            }
         }
      }
      #endregion

      #region Event Handlers
      private void sessionStateChangeHandler(object obj, SessionEventArgs args)
      {
      }

      private void clusterStateChangeHandler(object obj, EventArgs args)
      {
         // The cluster changes State before raising the event and fires only on real transitions,
         // so Disabled here means it just left Enabled. This keeps the count equal to the number
         // of enabled clusters.
         if (((ICluster)obj).State == ClusterState.Disabled)
         {
            Interlocked.Decrement(ref countEnabled);
         }
         else
         {
            Interlocked.Increment(ref countEnabled);
         }

         if (onClusterStateChange != null)
         {
            onClusterStateChange(obj, args);
         }
      }
      #endregion


      private const string scopeProperty = "Scope";
      private const string scope = "MyScope";

      /// <summary>
      /// Matched exactly against the Tag and Name of cache items in InitialiseService and
      /// createCluster.
      /// </summary>
      private const string clusterNodeTag = "Cluster";
      private const string serverNodeTag = "Server";
      private const string connectorNodeTag = "Host";

      private const string connectorsServerNodeName = "PSIConnector";

      private const string diagTagName = "Diag";

      private ISessionManager sessionManager;
      private ISession scopeSession;

      private MessageDispatcher messageDispatcher;

      private IDictionary<string, ICluster> clusters;

      /// <summary>
      /// Starts at 0 because every Cluster is constructed Disabled. It changes only through
      /// Interlocked calls in clusterStateChangeHandler.
      /// </summary>
      private long countEnabled = 0;
      #endregion

   }
}
