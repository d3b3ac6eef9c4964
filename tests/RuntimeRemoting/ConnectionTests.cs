using System;
using System.Collections.Generic;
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
	}
}
