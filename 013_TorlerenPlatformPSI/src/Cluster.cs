/*
 * Groups named connector sessions under one cluster and drives them as a unit. Enabling connects
 * each session that is neither connected nor connecting, disabling disconnects each one that is
 * neither disconnected nor disconnecting, and Send offers a message to every connected session.
 * State changes happen inside lock(this), and the state-change event fires before any session is
 * touched. Handlers for the session-level events are forwarded to the sessions held at
 * subscription time, so a session added later does not get handlers attached earlier.
 */
using System;
using System.Collections.Generic;


using Torleren.Platform.Logging;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
   public class Cluster : ICluster
   {
      #region Public methods & fields

      public Cluster(string name)
      {
         this.name = name;
         this.state = ClusterState.Disabled;

         sessions = new Dictionary<string, ISession>();
      }

      public void AddConnectorSession(ISession session)
      { 
         // Indexer assignment keyed by the session's Name: a second session with the same name
         // replaces the first instead of throwing, and names are matched case-sensitively.
         sessions[session.Name] = session;
      }

      public string Name
      {
         get { return name; }
      }

      public IList<string> ConnectorSessions
      {
         // Returns a copy of the keys, so callers can keep or change the list without affecting
         // the cluster.
         get { return new List<string>(sessions.Keys); }
      }

      public ClusterState State
      {
         get
         {
            lock (this)
            {
               return state;
            }
         }
      }

      public void Enable()
      {
         lock (this)
         {

            // Acts only on a Disabled-to-Enabled transition, so a repeated Enable raises no event
            // and the manager's enabled count is not incremented twice.
            if (state == ClusterState.Disabled)
            {
               state = ClusterState.Enabled;

               // State is already Enabled when handlers run, and they run while this thread still
               // holds the lock. ClusterManager relies on this when it reads State.
               fireClusterStateChangedEvent(this, new EventArgs());

               foreach (ISession session in sessions.Values)
               {
                  if (session.State != SessionStates.Connected && session.State != SessionStates.Connecting)
                  {
                     try
                     {
                        session.Connect();
                     }
                     catch (SessionException ex)
                     {
                        Logger.Write("cluster.Enable - Session Exception when connecting" + ex, System.Diagnostics.TraceEventType.Critical, Category.ClusterManager);
                        // The first SessionException is logged and stops the loop, and later
                        // sessions are not attempted. By then the cluster is already Enabled and
                        // its event has fired.
                        throw (ex);
                     }
                  }
               }
            }
         }
      }

      public void Disable()
      {
         lock (this)
         {
            // Mirror of Enable: only Enabled-to-Disabled acts, and exceptions from Disconnect are
            // not caught here.
            if (state == ClusterState.Enabled)
            {
               state = ClusterState.Disabled;

               fireClusterStateChangedEvent(this, new EventArgs());

               foreach (ISession session in sessions.Values)
               {
                  if (session.State != SessionStates.Disconnected && session.State != SessionStates.Disconnecting)
                  {
                     session.Disconnect();
                  }
               }
            }
         }
      }

      public ISession GetConnectorSession(string name)
      { 
         if (sessions.ContainsKey(name))
         {
            return sessions[name];
         }
         return null;
      }

      #region Message Methods
      public ClusterSendState Send(IMessage message)
      {
         ClusterSendState returnState;

         // Only the state check is locked. The loop below runs unlocked, so the state can change
         // during a send.
         lock (this)
         {
            if (state != ClusterState.Enabled)
            {
               return ClusterSendState.FailureClusterDisabled;
            }
         }

         // Returned unchanged when the cluster has no sessions.
         returnState = ClusterSendState.FailureNoSessionsFound;

         foreach (ISession session in sessions.Values)
         {
            ClusterSendState sessionSendState = ClusterSendState.FailureSessionNotConnected;

            if (session.State == SessionStates.Connected)
            {
               if (!session.Send(message))
               {
                  sessionSendState = ClusterSendState.FailureSessionCannotSend; 
               }
               else
               {
                  sessionSendState = ClusterSendState.Success;
               }
            }

            // Every connected session receives the message. Once any reports Success the result
            // stays Success, otherwise it holds the last session's outcome. Example: NotConnected,
            // Success, CannotSend gives Success, while NotConnected then CannotSend gives
            // FailureSessionCannotSend.
            if (returnState != ClusterSendState.Success)
            {
               returnState = sessionSendState;
            }
         }
         return returnState;
      }
      #endregion

      #region Events
      /// <summary>
      /// Each add or remove is applied to every session now in the dictionary, and the cluster
      /// keeps no handler list of its own.
      /// </summary>
      public event EventHandler<SessionEventArgs> OnSessionConnect
      {
         add
         {
            foreach (ISession session in sessions.Values)
            {
               session.ConnectedEventHandler += value;
            }
         }
         remove
         {
            foreach (ISession session in sessions.Values)
            {
               session.ConnectedEventHandler -= value;
            }
         }
      }

      public event EventHandler<SessionEventArgs> OnSessionDisconnect
      {
         add
         {
            foreach (ISession session in sessions.Values)
            {
               session.DisconnectedEventHandler += value;
            }
         }
         remove
         {
            foreach (ISession session in sessions.Values)
            {
               session.DisconnectedEventHandler -= value;
            }
         }
      }

      public event EventHandler<SessionEventArgs> OnDataSend
      {
         add
         {
            foreach (ISession session in sessions.Values)
            {
               session.SentEventHandler += value;
            }
         }
         remove
         {
            foreach (ISession session in sessions.Values)
            {
               session.SentEventHandler -= value;
            }
         }
      }

      public event EventHandler<SessionEventArgs> OnDataReceive
      {
         add
         {
            foreach (ISession session in sessions.Values)
            {
               session.ReceivedEventHandler += value;
            }
         }
         remove
         {
            foreach (ISession session in sessions.Values)
            {
               session.ReceivedEventHandler -= value;
            }
         }
      }

      private event EventHandler<EventArgs> clusterStateChanged;
      public event EventHandler<EventArgs> OnClusterStateChange
      {
         add
         {
            clusterStateChanged += value;
         }
         remove
         {
            clusterStateChanged -= value;
         }

      }
      #endregion
      #endregion

      #region Private helper methods
      private string name;
      private ClusterState state;

      private IDictionary<string, ISession> sessions;

      private void fireClusterStateChangedEvent(object obj, EventArgs args)
      {
         if (clusterStateChanged != null)
         {
            clusterStateChanged(obj, args);
         }
      }
      #endregion
   }
}
