using System;
using System.Collections.Generic;

using Torleren.Platform.Net;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// A service over all configured clusters. Its session events fan out to every cluster.
	/// </summary>
	public interface IClusterManager : IService
	{
      #region Public methods & fields

      IList<string> Clusters { get;}

      ICluster GetCluster(String name);

      #region Message Handling Methods
      ClusterSendState Send(IMessage message);
      /// <summary>
      /// Sends only when exactly one cluster is enabled. Otherwise it returns
      /// FailureNoClustersFound for none or FailureNoClusterSpecified for several.
      /// </summary>
      ClusterSendState SendDefault(IMessage message);

      #region Transparent message handling handler registers and unregisters
      /// <summary>
      /// Handlers are keyed by T and run only for messages whose runtime type is exactly T.
      /// </summary>
      void RegisterReceiveHandlerFor<T>(MessageReceivedHandler handler) where T : IMessage;

      void UnregisterReceiveHandlerFor<T>(MessageReceivedHandler handler) where T : IMessage;

      void RegisterSentHandlerFor<T>(MessageSentHandler handler) where T : IMessage;

      void UnregisterSentHandlerFor<T>(MessageSentHandler handler) where T : IMessage;

      void RegisterFailedHandlerFor<T>(MessageFailedHandler handler) where T : IMessage;

      void UnregisterFailedHandlerFor<T>(MessageFailedHandler handler) where T : IMessage;
      #endregion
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

      //raised when a cluster is enabled or disabled
      event EventHandler<EventArgs> OnClusterStateChange;
      #endregion

      #endregion
	}
}
