using System;
using System.Net.Sockets;
using System.Net;

using Torleren.Vellelia.Data;
using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Represents a remote server object that publishes project data.
	/// </summary>
	public sealed class RemoteServerProjectData : RemoteObject, IServerProjectData
	{
		#region Fields

		/// <summary>
		/// Only one subscription is kept. A second Subscribe replaces the first, and null means
		/// there is nothing to replay on Connect.
		/// </summary>
		private ServerProjectDataSubscription subscription;
		
		#endregion
		
		#region Properties

		/// <summary>
		/// Reads RemoteServerObject on every access, so calls follow whatever object the base class
		/// currently holds.
		/// </summary>
		private IServerProjectData serverProjectData
		{
			get
			{
				return (IServerProjectData) this.RemoteServerObject;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Connect the remote client object to the remote server object.
		/// </summary>
		/// <param name="remoteServer">The .NET Remoting URI for the remote server proxy.</param>
		/// <remarks>This should only be called from <see cref="Torleren.Vellelia.Runtime.Remoting.RemotingProxy"/>.</remarks> 
		public override void Connect(object remoteServer)
		{
			// call connect on base class so we can connect to the remote server we're proxying for
			base.Connect(remoteServer);			
			
			// Unlike RemoteServerItem, a failed resubscribe is not caught here. The exception
			// leaves Connect after base.Connect has already run, and the subscription is kept.
			resubscribe();
		}
		
		private void subscribe(ServerProjectDataSubscription subscription)
		{
			try
			{
				serverProjectData.Subscribe(subscription.ClientID, new ProjectDataUpdatedEventHandler(subscription.EventHandlerWrapper));
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "Subscribe", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "Subscribe", webex);
			}		
		}

		private void resubscribe()
		{
			if (subscription != null)
			{
				subscribe(subscription);
			}
		}
		
		/// <summary>
		/// Subscribes to project data updated notifications.
		/// </summary>
		/// <param name="id">The identifier of the subscribing client.</param>
		/// <param name="handler">The <see cref="Torleren.Vellelia.Data.ProjectDataUpdatedEventHandler"/> to be called when the project data is updated.</param>
		/// <exception cref="Torleren.Vellelia.Runtime.Remoting.RemotingException">An error occurred while publishing the remote object reference.</exception>
		public void Subscribe(Guid id, ProjectDataUpdatedEventHandler handler)
		{
			// The field is assigned before the remote call. Even if subscribe throws, the
			// subscription stays stored and is retried on the next Connect.
			CheckConnected();
			// initilaize a new subscription
			subscription = new ServerProjectDataSubscription(id, handler);
			
			subscribe(subscription);
		}

		/// <summary>
		/// Unsubscribes from project data updated notifications.
		/// </summary>
		/// <exception cref="Torleren.Vellelia.Runtime.Remoting.RemotingException">An error occurred while publishing the remote object reference.</exception>
		public void Unsubscribe(Guid id)
		{
			CheckConnected();

			try
			{
				// The id is not compared with the stored subscription's ClientID, so a successful
				// call with any id clears the stored subscription.
				serverProjectData.Unsubscribe(id);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "Unsubscribe", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "Unsubscribe", webex);
			}

			// revoke our subscription
			subscription = null;
		}

		/// <summary>
		/// Reads the project data stored on the remote server.
		/// </summary>
		/// <returns>A <see cref="Torleren.Vellelia.Data.ProjectDataSet"/> containing all the persisted project data.</returns>
		/// <exception cref="Torleren.Vellelia.Runtime.Remoting.RemotingException">An error occurred while publishing the remote object reference.</exception>
		public ProjectDataSet Read()
		{
			CheckConnected();

			try
			{
				return serverProjectData.Read();
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "Read", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "Read", webex);
			}
		}
		
		/// <summary>
		/// Updates the project data stored on the remote server.
		/// </summary>
		/// <param name="hostID">The identifier of the host making the update.</param>
		/// <param name="rowChanges">The <see cref="Torleren.Vellelia.Data.RowChange"/> objects containing the row changes to persist.</param>
		/// <param name="persistenceMode">The <see cref="Torleren.Vellelia.Data.PersistenceMode"/> used to persist the project data.</param>
		/// <param name="updateMode">The <see cref="Torleren.Vellelia.Data.UpdateMode"/> used to notify subscribers of the project data.</param>
		/// <exception cref="Torleren.Vellelia.Runtime.Remoting.RemotingException">An error occurred while publishing the remote object reference.</exception>
		public void Update(Guid hostID, RowChange[] rowChanges, PersistenceMode persistenceMode, UpdateMode updateMode)
		{
			CheckConnected();

			try
			{
				serverProjectData.Update(hostID, rowChanges, persistenceMode, updateMode);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "Update", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "Update", webex);
			}
		}

		/// <summary>
		/// Reads the property stored on the remote server.
		/// </summary>
		/// <param name="propertyName">The name of the project data property to read.</param>
		/// <returns>The value of the property.</returns>
		public string ReadProperty(string propertyName)
		{
			CheckConnected();

			try
			{
				return serverProjectData.ReadProperty(propertyName);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "ReadProperty", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "ReadProperty", webex);
			}
		}
		
		/// <summary>
		/// Updates the property stored on the remote server.
		/// </summary>
		/// <param name="propertyName">The name of the project data property to update.</param>
		/// <param name="value">The new value of the property.</param>
		public void UpdateProperty(string propertyName, string value)
		{
			CheckConnected();

			try
			{
				serverProjectData.UpdateProperty(propertyName, value);
			}
			catch (SocketException se)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "UpdateProperty", se);
			}
			catch (WebException webex)
			{
				throw ProcessConnectionError(serverProjectData.GetType().FullName, "UpdateProperty", webex);
			}
		}
		
        /// <summary>
        /// Gets the historical cache period.
        /// </summary>
        /// <returns>The time period specifing the point in time when the data will be available. Null if data can be obtained at anytime</returns>
        public TimePeriod GetHistoricalCachePeriod()
        {
            CheckConnected();
            try
            {
                // A null result means the data can be obtained at any time.
                return serverProjectData.GetHistoricalCachePeriod();
            }
            catch (SocketException se)
            {
                throw ProcessConnectionError(serverProjectData.GetType().FullName, "GetHistoricalCachePeriod", se);
            }
            catch (WebException webex)
            {
                throw ProcessConnectionError(serverProjectData.GetType().FullName, "GetHistoricalCachePeriod", webex);
            }
        }
		#endregion
	}
}
