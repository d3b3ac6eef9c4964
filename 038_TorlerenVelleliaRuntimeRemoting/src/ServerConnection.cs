using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Collections;
using System.Runtime.Remoting;

using Torleren.Common;
using static Torleren.Common.ConfigurationFileManagement.PlatformConfiguration;

namespace Torleren.Vellelia.Runtime.Remoting
{
    /// <summary>
	/// Encapsulates a session with an <see cref="IServer"/> instance over remoting.
	/// </summary>
	public sealed class ServerConnection : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// It is set once by dispose and checked by the timer callbacks so that they stop
		/// scheduling work.
		/// </summary>
		bool disposed;

		Uri serverUri;
		IClientConnection clientConnection;

		RemoteServerDiagnostics remoteServerDiagnostics;
		RemoteServerProject remoteServerProject;
		RemoteServerProjectData remoteServerProjectData;
		RemoteServerItem remoteServerItem;
		RemoteServerItemData remoteServerItemData;

		/// <summary>
		/// The heartbeat and reconnect timers are one-shot. Each callback creates the next timer,
		/// so at most one of each is pending at a time.
		/// </summary>
		Timer heartbeatTimer;
		long heartbeatCounter;

		Timer reconnectTimer;
		long reconnectCounter;
		ArrayList channels;

		/// <summary>
		/// The field is volatile because timer callbacks read it from thread-pool threads without
		/// taking the lock.
		/// </summary>
		volatile ServerConnectionState state = ServerConnectionState.Closed;

		readonly Guid id = Guid.NewGuid();
		object stateLockObject = new object();

		public static readonly string ServerObjectRelativeUri = "ServerProject";

        /// <summary>
		/// Constructs a new <see cref="ServerConnection"/>.
		/// </summary>
		public ServerConnection()
		{
			channels = new ArrayList();

			remoteServerDiagnostics = new RemoteServerDiagnostics();
			remoteServerProject = new RemoteServerProject();
			remoteServerProjectData = new RemoteServerProjectData();
			remoteServerItem = new RemoteServerItem();
			remoteServerItemData = new RemoteServerItemData();

			// Any failed remote call on one of the proxies moves the whole connection to Broken
			// and starts reconnecting.
			remoteServerDiagnostics.RemoteCallFailed += reconnect;
			remoteServerProject.RemoteCallFailed += reconnect;
			remoteServerProjectData.RemoteCallFailed += reconnect;
			remoteServerItem.RemoteCallFailed += reconnect;
			remoteServerItemData.RemoteCallFailed += reconnect;
		}

		~ServerConnection()
		{
			dispose(false);
		}

		/// <summary>
		/// Gets the state of the server connection.
		/// </summary>
		public ServerConnectionState State
		{
			get { return state; }
		}

		/// <summary>
		/// The handler is invoked inside the state lock on whichever thread changed the state,
		/// which may be a timer thread.
		/// </summary>
		public ConnectionStateChangedEventHandler StateChanged;

		/// <summary>
		/// Gets the unique id of this connection.
		/// </summary>
		public Guid ID
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the name of the machine connected to.
		/// </summary>
		public string MachineName
		{
			// This returns the local machine name, not the server's.
			get
			{
				return Environment.MachineName;
			}
		}

		/// <summary>
		/// Gets the <see cref="RemoteServerDiagnostics"/> for this connection.
		/// </summary>
		public RemoteServerDiagnostics RemoteServerDiagnostics
		{
			get
			{
				checkDisposed();
				checkOpen();

				return remoteServerDiagnostics;
			}
		}

		/// <summary>
		/// Gets the <see cref="RemoteServerProject"/> corresponding to the
		/// connection.
		/// </summary>
		public RemoteServerProject RemoteServerProject
		{
			get
			{
				checkDisposed();
				checkOpen();

				return remoteServerProject;
			}
		}

		/// <summary>
		/// Gets the <see cref="RemoteServerProjectData"/> corresponding to the
		/// connection.
		/// </summary>
		public RemoteServerProjectData RemoteServerProjectData
		{
			get
			{
				checkDisposed();
				checkOpen();

				return remoteServerProjectData;
			}
		}

		/// <summary>
		/// Gets the <see cref="RemoteServerItem"/> corresponding to the
		/// connection.
		/// </summary>
		public RemoteServerItem RemoteServerItem
		{
			get
			{
				checkDisposed();
				checkOpen();

				return remoteServerItem;
			}
		}

		/// <summary>
		/// Gets the <see cref="RemoteServerItemData"/> corresponding to the
		/// connection.
		/// </summary>
		public RemoteServerItemData RemoteServerItemData
		{
			get
			{
				checkDisposed();
				checkOpen();

				return remoteServerItemData;
			}
		}

		/// <summary>
		/// Open a connection to the remote server
		/// </summary>
		public void Open(Uri serverUri)
		{
			if (serverUri == null)
				throw new ArgumentNullException("serverUri");

			// Open is allowed only from Closed. After a break the state is Broken, and recovery
			// happens through the reconnect timer instead.
			checkDisposed();

			// can only open from closed state
			if (State != ServerConnectionState.Closed)
				throw new InvalidOperationException("The connection is not closed.");

			this.serverUri = serverUri;
			// Channels are registered before connecting and are kept so that dispose can
			// unregister them. An unsupported URI scheme throws here.
			this.channels = this.registerChannels(serverUri);

			try
			{
                // Only network and remoting failures are wrapped in ConnectionFailedException;
                // other exceptions pass through unchanged.
                this.connectToServer(serverUri);
			}
			catch (SocketException ex)
			{
				this.throwConnectionFailedException(ex);
			}
			catch (WebException ex)
			{
                this.throwConnectionFailedException(ex);
			}
			catch (RemotingException ex)
			{
				this.throwConnectionFailedException(ex);
			}
		}

		#region --- MarshalByRefObject ---

		/// <summary>
		/// Return a null instance instead of an ILease because we will manage
		/// the lifetime of our own objects.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// A null lease keeps the client-side object alive while the server holds a reference
			// to it for callbacks.
			return null;
		}
		#endregion

		/// <summary>
		/// Closes the existing connection and attempts to create a new connection
		/// to the server.
		/// </summary>
		public void Reconnect()
		{
			lock (stateLockObject)
			{
			// a reconnect is already pending when the connection is broken
			if (state == ServerConnectionState.Broken)
				return;

			// close the client connection
			try { clientConnection.Close(); }
			catch { }

			// detach all remote perspective event sinks
			remoteServerDiagnostics.Disconnect();
			// Detaching the sinks before marking the state Broken makes handlers see Broken only
			// after the old proxies are released.
			remoteServerProject.Disconnect();
			remoteServerProjectData.Disconnect();
			remoteServerItem.Disconnect();
			remoteServerItemData.Disconnect();

			// update the connection state
			this.updateState(ServerConnectionState.Broken);

			// schedule reconnection
			this.scheduleReconnect();
			}
		}

		private void throwConnectionFailedException(Exception ex)
		{
			throw new ConnectionFailedException("A connection to the server could not be established.\r\nConfirm that the Vellelia Service is running and that a network connection is available.", ex);
		}

		private void connectToServer(Uri serverUri)
		{
			// create server proxy using remoting
			IServer server = (IServer)Activator.GetObject(typeof(Torleren.Vellelia.Runtime.Remoting.IServer), serverUri.AbsoluteUri + ServerObjectRelativeUri);

			// create client connection
			this.clientConnection = server.OpenConnection(this);

			// connect remote perspective event sinks
			this.remoteServerDiagnostics.Connect(clientConnection.GetServerDiagnostics());
			// State changes to Open only after all five proxies are connected, so accessors never
			// return a half-connected set.
			this.remoteServerProject.Connect(clientConnection.GetServerProject());
			this.remoteServerProjectData.Connect(clientConnection.GetServerProjectData());
			this.remoteServerItem.Connect(clientConnection.GetServerItem());
			this.remoteServerItemData.Connect(clientConnection.GetServerItemData());

			// we are running again
			this.updateState(ServerConnectionState.Open);

			// schedule our first heartbeat
			this.scheduleHeartbeat();
		}

		private void reconnect(object sender, RemoteCallFailedEventArgs e)
		{
			this.Reconnect();
		}

		private ArrayList registerChannels(Uri serverUri)
		{
			// check the user requested scheme

			try
			{
				// The scheme must name a RemotingProtocol value, compared case-insensitively.
				// Anything else is reported as an unsupported scheme.
				Enum.Parse(typeof(RemotingProtocol), serverUri.Scheme, true);
			}
			catch (ArgumentException)
			{
				throw new ArgumentException("The scheme of the URI is not supported.", "serverUri");
			}

			// define the different channels and channel sinks allowed
			return RemotingChannelHelper.RegisterChannels(RemotingChannelHelper.Role.Client);
		}

		private void scheduleHeartbeat()
		{
			heartbeatCounter++;
			// A period of -1 makes the timer fire once. The previous timer is replaced without
			// being disposed.
			heartbeatTimer = new Timer(heartbeat, null, ApplicationConfig.AppSettings.HeartbeatPeriod, TimeSpan.FromMilliseconds(-1));
		}

		private void stopHeartbeat()
		{
			if (heartbeatTimer != null)
			{
				heartbeatTimer.Dispose();
				heartbeatTimer = null;
			}
		}

		private void heartbeat(object state)
		{
			// check if we are disposing and we should no longer run
			if (!disposed && State == ServerConnectionState.Open)
			{
				try
				{
					// Check that the server is still there and hasn't crashed
					bool success = clientConnection.ConfirmConnection();

					if (success)
					{
						// schedule the next heartbeat
						this.scheduleHeartbeat();
					}
					else
					{
						this.Reconnect();
					}
				}
				catch
				{
					// Any exception, including a network failure, is treated as a broken
					// connection.
					this.Reconnect();
				}
			}
		}

		private void scheduleReconnect()
		{
			reconnectCounter++;
			// The timer fires once per attempt, and each failure schedules another attempt, so
			// retries continue until one succeeds or the object is disposed.
			reconnectTimer = new Timer(reconnect, null, ApplicationConfig.AppSettings.ReconnectPeriod, TimeSpan.FromMilliseconds(-1));
		}

		private void stopReconnect()
		{
			if (reconnectTimer != null)
			{
				reconnectTimer.Dispose();
				reconnectTimer = null;
			}
		}

		private void reconnect(object state)
		{
			// check if we are disposing and we should no longer run
			// check if we have already fixed our connection
			if (!disposed && State == ServerConnectionState.Broken)
			{
				try
				{
					this.connectToServer(serverUri);
				}
				catch
				{
					this.scheduleReconnect();
				}
			}
		}

		/// <summary>
		/// Updates and broadcasts the state change.
		/// </summary>
		private void updateState(ServerConnectionState newState)
		{
			lock (stateLockObject)
			{
				// The previous state is read inside the lock, so concurrent updates report
				// consistent transitions.
				ConnectionStateChangedEventArgs args = new ConnectionStateChangedEventArgs(this.state, newState);
				this.state = newState;

				if (StateChanged != null)
					StateChanged(this, args);
			}
		}

		private void checkDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(typeof(ServerConnection).FullName);
		}

		private void checkOpen()
		{
			if (State != ServerConnectionState.Open)
				throw new InvalidOperationException("The connection to the server is not open.");
		}

		private void dispose(bool disposing)
		{
			if (!disposed)
			{
				// Timers are managed objects and are disposed only on an explicit Dispose, never
				// from the finalizer.
				if (disposing)
				{
					// dispose the heartbeat and reconnect timers
					this.stopHeartbeat();
					this.stopReconnect();
				}

				// close the client connection
				try { clientConnection.Close(); }
				catch { }

				// unregister the channels
				if (channels != null)
				{
					// Channels are unregistered globally with ChannelServices, which affects the
					// whole application domain.
					foreach (System.Runtime.Remoting.Channels.IChannel channel in channels)
					{
						System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
					}
				}
			}

			// at this point we should have cleaned up the network channels

			disposed = true;
		}

		public void Dispose()
		{
			dispose(true);

			GC.SuppressFinalize(this);		// prevent finalization
		}
	}
}
