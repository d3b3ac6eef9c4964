/*
 * Tests the client connection to a runtime server. The first test kills and restarts a real server
 * process, and checks that the connection reports Broken, then Open again, with the project still
 * readable afterwards. The second test opens to a port with no listener and checks that the
 * failure leaves the connection Closed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Torleren.Vellelia.Runtime.Remoting;
using Xunit;

namespace RuntimeRemoting.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void OpenConnectsThenReconnectsAfterTheServerRestarts()
		{
			using (RuntimeServerProcess server = new RuntimeServerProcess())
			{
				ServerConnection connection = server.Connection;
				List<ServerConnectionState> states = new List<ServerConnectionState>();
				// The event may be raised off the test thread, so the list is locked here and
				// again when it is read at the end. The handler is attached after Open, so only
				// the later Broken and Open transitions are recorded.
				connection.StateChanged += (sender, e) => { lock (states) states.Add(e.CurrentState); };
				Assert.Equal(ServerConnectionState.Open, connection.State);
				Assert.Equal("Stopped", connection.RemoteServerProject.GetProperty("State"));

				server.Kill();
				RuntimeServerProcess.WaitFor(() => connection.State == ServerConnectionState.Broken, "the heartbeat to find the server gone");
				server.Start();
				RuntimeServerProcess.WaitFor(() => connection.State == ServerConnectionState.Open, "the reconnection");

				Assert.Equal("Stopped", connection.RemoteServerProject.GetProperty("State"));
				lock (states)
					Assert.Equal(new[] { ServerConnectionState.Broken, ServerConnectionState.Open }, states.ToArray());
			}
		}

		[Fact]
		public void OpenFailsWhenNoServerListens()
		{
			using (ServerConnection connection = new ServerConnection())
			{
				// Binding to port 0 lets the OS pick a free loopback port. Stopping the listener
				// releases it again, so the Open below targets a port that nothing listens on.
				TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				int port = ((IPEndPoint)listener.LocalEndpoint).Port;
				listener.Stop();

				Assert.Throws<ConnectionFailedException>(() => connection.Open(new Uri("http://127.0.0.1:" + port + "/")));
				Assert.Equal(ServerConnectionState.Closed, connection.State);
				// With the connection still Closed, the remote project is unavailable, so reading
				// the property throws.
				Assert.Throws<InvalidOperationException>(() => connection.RemoteServerProject);
			}
		}
	}
}
