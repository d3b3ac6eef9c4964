using System;
using System.Collections.Generic;

using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// A named group of connector sessions that is enabled and disabled together; sends go through
	/// its connected sessions.
	/// </summary>
	public interface ICluster
	{
      #region Public methods & fields

      string Name { get;}
      
      IList<string> ConnectorSessions { get;}

      ClusterState State { get;}

      #region Control methods
      void Disable();

      void Enable();
      #endregion

      /// <summary>
      /// Returns null when no session has that name.
      /// </summary>
      ISession GetConnectorSession(string name);
      #region Message Handling Methods
      /// <summary>
      /// Returns Success if any connected session accepted the message.
      /// </summary>
      ClusterSendState Send(IMessage message);
      #endregion

      #region Events
      //raised when a session is connected
      event EventHandler<SessionEventArgs> OnSessionConnect;

      //raised when a session is disconnected
      event EventHandler<SessionEventArgs> OnSessionDisconnect;

      //raised when data is sent - args include IMessage object
      event EventHandler<SessionEventArgs> OnDataSend;

      //raised when data is received - args include IMessage object
      event EventHandler<SessionEventArgs> OnDataReceive;

      //raised when cluster is enabled or disabled
      event EventHandler<EventArgs> OnClusterStateChange;
      #endregion

      #endregion

	}
}
