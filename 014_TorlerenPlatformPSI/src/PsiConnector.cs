/*
 * Runs the PSI connector service: on initialisation it opens a listener on the endpoint held in
 * the host environment under ServiceName and wraps each accepted session in a
 * ConnectorListenerSession. Received requests are paired with their session and queued on a
 * LiveQueue, and each queued element is handed back to that same session for processing. A single
 * MessageHandlerBuilder, and so a single DataAccessFacade, is shared by every session and also
 * receives the static tags and datasource attachments made here. Finalising stops the session
 * manager before the connector shuts down gracefully.
 */
using System.Collections.Generic;
using Torleren.Platform.Collections;
using Torleren.Platform.Collections.Generic;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.PSI.Settings;
using Torleren.Platform.Logging;
using PluginFramework = Torleren.Platform.PluginFramework;
using Torleren.Platform.PluginFramework;

namespace Torleren.Platform.PSI
{
	[ImplementsServiceAttribute(typeof(IConnector)), ServiceImplementerAttribute()]
	public class PsiConnector : BaseConnector
	{
		private const string _scopePropName = "Scope";
		/// <summary>
		/// Passed to every listener session, so all sessions see the same DataAccessFacade tag
		/// table and handler map.
		/// </summary>
		private MessageHandlerBuilder _messageHandlerBuilder;
		/// <summary>
		/// Each element keeps the request together with the session it came in on, so the dequeue
		/// handler can route it back to that session.
		/// </summary>
		private LiveQueue<KeyValuePair<ConnectorListenerSession, BasePsiRequestMessage>> _pendingRequests;

		public PsiConnector()
			: base()
		{
			this._messageHandlerBuilder = new MessageHandlerBuilder();
			this._pendingRequests = new LiveQueue<KeyValuePair<ConnectorListenerSession, BasePsiRequestMessage>>();
			// The handler is attached in the constructor, before any listener exists, so every
			// request that RecieveMessage enqueues has a consumer.
			this._pendingRequests.OnElementAvailable += new ElementAvailable<KeyValuePair<ConnectorListenerSession, BasePsiRequestMessage>>(this.PendingRequests_OnElementAvailable);
		}

		public override void InitialiseService()
		{
		    base.InitialiseService();

		    // Runs after base initialisation has completed.
		    InitialiseTransport();
		}

		public override void FinaliseService()
		{
            // The session manager is finalised first, so it stops before the graceful connector
            // shutdown and the base finalisation run.
            FinaliseTransport();

		    this.Shutdown(ConnectorShutdownMode.Graceful);

		    base.FinaliseService();
		}

		/// <summary>
		/// Called by TransportProvider RecvMsgDispatcher
		/// </summary>
		/// <param name="connectorSession">Session the request was received on</param>
		/// <param name="requestMessage">The received request</param>
		public void RecieveMessage(ConnectorListenerSession connectorSession, BasePsiRequestMessage requestMessage)
		{
      KeyValuePair<ConnectorListenerSession, BasePsiRequestMessage> sessionAndRequestMessage =
        new KeyValuePair<ConnectorListenerSession, BasePsiRequestMessage>(connectorSession, requestMessage);

      // The field is read once into a local, so the null check and the enqueue use the same
      // reference; when it is null the request is dropped without any reply.
      LiveQueue<KeyValuePair<ConnectorListenerSession, BasePsiRequestMessage>> liveQueue = _pendingRequests;
      if (null != liveQueue)
      {
        liveQueue.Enqueue(sessionAndRequestMessage);
      }
		}

		/// <summary>
		/// Resolve the given static tags in the datasource and add them to the tag table
		/// </summary>
		public override void UpdateStaticTags(IDatasource datasource, IList<string> tagNames)
		{
			// A null list adds nothing to the tag table.
			if (tagNames != null)
			{
				foreach (string tagName in tagNames)
				{
					TagReference tagReference = new TagReference(tagName);
					ITag tag = datasource.ResolveTag(tagReference);
					// Each name gets a new hash from TagHashGenerator and an entry is added
					// whatever ResolveTag returns, so a name the datasource cannot resolve still
					// gets a table entry.
					TagEntry tagEntry = new TagEntry(tagReference, TagHashGenerator.GetNextHash(), datasource, tag);
					this._messageHandlerBuilder.DataAccessFacadeObject.AddTagEntryToTagTable(tagReference, tagEntry);
				}
			}
		}

		/// <summary>
		/// Attach the session to every datasource and send it the current status of each datasource
		/// </summary>
		public override void UpdateDataSourceStatus(object sender)
		{
			ISession session = sender as ISession;

			foreach (IDatasource datasourceObject in Datasources)
			{
				int datasourceHash = GetHashCodeForDatasource(datasourceObject.Name);

				// Null is passed for the tag entry, so only the session's link to the datasource
				// is recorded here, not a link to any tag.
				this._messageHandlerBuilder.DataAccessFacadeObject.AttachSession(datasourceObject, datasourceObject.Priority, datasourceHash, null, session);

				// Reports the online status and priority each datasource has at the moment of this
				// call.
				DatasourceStatusMessage msg = new DatasourceStatusMessage(datasourceObject.Name, datasourceHash, datasourceObject.OnlineStatus, datasourceObject.Priority, PeerDataSourceState.Uninitialized);

				session.Send(msg);
			}
			
		}

		private void InitialiseTransport()
		{
      BaseConnectorSettings settings = BaseConnectorSettings.Default;

			// this will be set by unit tests to avoid a namespace clash
			if (!PluginHost.Instance.HostEnvironment.ContainsKey(_scopePropName))
			{
	          PluginHost.Instance.HostEnvironment.Add(_scopePropName, "MyScope");
			}

			ISessionManager sessionManager = PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager");

			// Without a session manager the method logs and returns, and no listener is created.
			if (null == sessionManager)
			{
				string msg = string.Format("Could not find implementation of ISessionManager interface.");
				Logger.Write(msg, System.Diagnostics.TraceEventType.Error, Category.General);
				return;
			}

			var endpoint = string.Empty;

			// When the host environment has no entry under ServiceName, no listener is created and
			// nothing is logged.
			if (PluginHost.Instance.HostEnvironment.ContainsKey(ServiceName))
			{
                endpoint = PluginHost.Instance.HostEnvironment[ServiceName];

				_listener = sessionManager.CreateListener(endpoint);
			
				if (null == _listener)
				{
					string msg = string.Format("Failed to create a listener. Could not find matching endpoint {0}.", ServiceName);
					Logger.Write(msg, System.Diagnostics.TraceEventType.Error, Category.General);
					return;
				}

				// The accept handler is attached before Listen, so the first accepted session is
				// already handled.
				_listener.AcceptingEventHandler += ListenerConnectedEventHandler;
				_listener.Listen();
			}
		}

        private void FinaliseTransport()
        {
            var sessionManager = PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager");
            if (null != sessionManager)
            {
                sessionManager.FinaliseService();
            }
        }

		/// <summary>
		/// Creates a ConnectorListenerSession object around the incoming Net.Session
		/// </summary>
		/// <param name="sender"> Must be an ISession</param>
		private void ListenerConnectedEventHandler(object sender, SessionEventArgs e)
		{
            // The new object is not stored in this class; the connector and the shared builder are
            // handed to it on construction.
            new ConnectorListenerSession(this, this._messageHandlerBuilder, sender as ISession);
		}

        private void PendingRequests_OnElementAvailable(object sender, ElementAvailableEventArgs<KeyValuePair<ConnectorListenerSession, BasePsiRequestMessage>> ea)
        {
            KeyValuePair<ConnectorListenerSession, BasePsiRequestMessage> sessionAndRequestMessage = ea.Item;
            // Routes the request back to the session it arrived on, which processes it.
            sessionAndRequestMessage.Key.PendingRequests_OnElementAvailable(ea.Item.Value);
        }
	}
}
